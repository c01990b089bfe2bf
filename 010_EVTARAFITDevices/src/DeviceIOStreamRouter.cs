using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Contains multiple <see cref="IDeviceIOStream"/> objects and routes input from
	/// the contained streams through a single <see cref="IDeviceIOStream"/> object,
	/// and routes output through all enabled contained <see cref="IDeviceIOStream"/> object.
	/// </summary>
	[Obsolete("TODO: Create replacement in EVTARA.FIT.Communication project.")]
	public class DeviceIOStreamRouter : IDeviceIOStream
	{
		/// <summary>
		/// The key is the stream name, the value is the <see cref="IDeviceIOStream"/> object.
		/// </summary>
		private IDictionary<string, IDeviceIOStream> _streamMap;

		/// <summary>
		/// Input stream names.
		/// </summary>
		private ISet<string> _inputs;

		/// <summary>
		/// Output stream names.
		/// </summary>
		private ISet<string> _outputs;

		/// <summary>
		/// Used to sync <see cref="SetInput" /> and related methods.
		/// </summary>
		private object _syncLock;
		
		/// <summary>
		/// Initializes a new instance of <see cref="DeviceIOStreamRouter"/>.
		/// </summary>
		public DeviceIOStreamRouter()
		{
			_streamMap = new Dictionary<string, IDeviceIOStream>();
			_inputs = new HashSet<string>();
			_outputs = new HashSet<string>();
			_syncLock = new object();
		}

		/// <summary>
		/// Sets input stream.
		/// </summary>
		public void SetInput(string name)
		{
			// A null name is allowed here and clears the input path. Any other name must already
			// be registered with AddStream.
			if (name != null && !StreamMap.ContainsKey(name))
			{
				throw new ArgumentException(string.Format("\"{0}\" is not an existing stream name.", name), "name");
			}

			lock (_syncLock)
			{
				_inputs.Clear();
				// Unsubscribes from every stream, not just the current inputs, so afterwards the
				// only stream raising DataRead through the router is the new input.
				foreach (var stream in StreamMap.Values)
				{
					stream.DataRead -= stream_DataRead;
				}

				if (name != null)
				{
					_inputs.Add(name);
					OnInputAdded(name);
				}
			}
		}

		/// <summary>
		/// Sets an output stream.
		/// </summary>
		public void SetOutput(string name)
		{
			// A null name disables all outputs.
			if (name != null && !StreamMap.ContainsKey(name))
			{
				throw new ArgumentException(string.Format("\"{0}\" is not an existing stream name.", name), "name");
			}

			lock (_syncLock)
			{
				_outputs.Clear();
				if (name != null)
				{
					_outputs.Add(name);
				}
			}
		}

		/// <summary>
		/// Adds an input stream.
		/// </summary>
		public void AddInput(string name)
		{
			// Unlike SetInput, a null name is not allowed: the dictionary lookup throws
			// ArgumentNullException.
			if (!StreamMap.ContainsKey(name))
			{
				throw new ArgumentException(string.Format("\"{0}\" is not an existing stream name.", name), "name");
			}

			lock (_syncLock)
			{
				// HashSet.Add returns false for a name that is already an input, which keeps
				// DataRead from being subscribed twice.
				if (_inputs.Add(name))
				{
					OnInputAdded(name);
				}
			}
		}

		/// <summary>
		/// Removes an input stream.
		/// </summary>
		public void RemoveInput(string name)
		{
			if (!StreamMap.ContainsKey(name))
			{
				throw new ArgumentException(string.Format("\"{0}\" is not an existing stream name.", name), "name");
			}

			lock (_syncLock)
			{
				_inputs.Remove(name);
				// Unsubscribing a handler that was never attached does nothing, so removing a name
				// that is not an input is harmless.
				OnInputRemoved(name);
			}
		}

		/// <summary>
		/// Enables an output stream.
		/// </summary>
		public void AddOutput(string name)
		{
			if (!StreamMap.ContainsKey(name))
			{
				throw new ArgumentException(string.Format("\"{0}\" is not an existing stream name.", name), "name");
			}

			lock (_syncLock)
			{
				_outputs.Add(name);
			}
		}

		/// <summary>
		/// Disables an output stream.
		/// </summary>
		public void RemoveOutput(string name)
		{
			if (!StreamMap.ContainsKey(name))
			{
				throw new ArgumentException(string.Format("\"{0}\" is not an existing stream name.", name), "name");
			}

			lock (_syncLock)
			{
				_outputs.Remove(name);
			}
		}

		/// <summary>
		/// Gets a collection of stream names in the input path.
		/// </summary>
		public IEnumerable<string> Inputs
		{
			// Returns a snapshot, so callers can enumerate it while inputs change.
			get { return _inputs.ToList(); }
		}

		/// <summary>
		/// Gets a collection of stream names in the output path.
		/// </summary>
		public IEnumerable<string> Outputs
		{
			get { return _outputs.ToList(); }
		}

		/// <summary>
		/// Gets the name->stream dictionary.
		/// </summary>
		protected IDictionary<string, IDeviceIOStream> StreamMap
		{
			get { return _streamMap; }
		}

		/// <summary>
		/// Stores an <see cref="IDeviceIOStream"/> under the specified name.
		/// </summary>
		protected void AddStream(string name, IDeviceIOStream stream)
		{
			// Throws ArgumentException for a duplicate name. A new stream is neither an input nor
			// an output until it is added to one.
			StreamMap.Add(name, stream);
		}
		
		/// <summary>
		/// Removes an <see cref="IDeviceIOStream"/>.
		/// </summary>
		protected bool RemoveStream(string name)
		{
			// Must run before the map entry is removed, because OnInputRemoved looks the stream up
			// through StreamMap.
			if (StreamMap.ContainsKey(name) == true)
			{
				OnInputRemoved(name);
			}

			lock (_syncLock)
			{
				_inputs.Remove(name);
				_outputs.Remove(name);
			}

			// Returns false when no stream had this name.
			return StreamMap.Remove(name);
		}

		/// <summary>
		/// Gets all the stream names.
		/// </summary>
		public IEnumerable<string> StreamNames
		{
			// A live view of the keys, not a copy.
			get { return StreamMap.Keys; }
		}

		/// <summary>
		/// Gets an <see cref="IDeviceIOStream"/> by its specified name.
		/// </summary>
		public IDeviceIOStream GetStream(string name)
		{
			IDeviceIOStream stream;
			StreamMap.TryGetValue(name, out stream);
			// Returns null for an unknown name instead of throwing.
			return stream;
		}

		private void OnInputAdded(string name)
		{
			StreamMap[name].DataRead += stream_DataRead;
		}

		private void OnInputRemoved(string name)
		{
			StreamMap[name].DataRead -= stream_DataRead;
		}

		private void stream_DataRead(object sender, DataEventArgs e)
		{
			if (DataRead != null)
			{
				// Raised with the router as sender, so subscribers do not see which input stream
				// the data came from.
				DataRead(this, e);
			}
		}

		#region IDeviceIOStream implementation
		
		/// <summary>
		/// The I/O streams are closed.
		/// </summary>
		public event EventHandler Closed;
	
		/// <summary>
		/// Dispatched when data is on the input stream. Used for input streams only.
		/// </summary>
		public event EventHandler<DataEventArgs> DataRead;

		/// <summary>
		/// Starts all of the streams.
		/// </summary>
		public void Open()
		{
			foreach (var stream in StreamMap.Values)
			{
				stream.Open();
			}
		}

		/// <summary>
		/// Closes all of the streams.
		/// </summary>
		public void Close()
		{
			foreach (var stream in StreamMap.Values)
			{
				stream.Close();
			}

			// Raised once, after every contained stream has been closed.
			if (Closed != null)
			{
				Closed(this, EventArgs.Empty);
			}
		}
		
		/// <summary>
		/// Returns <see langword="true"/> if any stream is open.
		/// </summary>
		public bool IsOpen
		{
			get
			{
				foreach (var stream in StreamMap.Values)
				{
					if (stream.IsOpen == true)
					{
						return true;
					}
				}
				// An empty router reports false.
				return false;
			}
		}
	
		/// <summary>
		/// Gets whether or not instance has been disposed.
		/// </summary>
		public bool IsDisposed { get; private set; }
		
		/// <summary>
		/// Gets the globally unique <see cref="object"/> defining the connection instance path to the I/O stream.
		/// </summary>
		public virtual object ConnectionPathID
		{
			get { return null; }
		}
		
		#endregion

		#region IDeviceOutputStream

		/// <summary>
		/// Writes to all enabled output streams.
		/// </summary>
		public void Write(byte[] bytes, int startIndex, int length)
		{
			// Holding the lock while writing keeps the output set from changing part-way through a
			// single write.
			lock (_syncLock)
			{
				foreach (string name in _outputs.ToList()) // Make shallow copy in case _outputs is modified
				{
					StreamMap[name].Write(bytes, startIndex, length);
				}
			}
		}

		#endregion

		/// <summary>
		/// Flushes all output streams.
		/// </summary>
		public void FlushBuffers()
		{
			lock (_syncLock)
			{
				foreach (string name in _outputs)
				{
					StreamMap[name].FlushBuffers();
				}
			}
		}

		/// <summary>
		/// Disposes of all contained IDeviceIOStream objects.
		/// </summary>
		public void Dispose()
		{
			foreach (var stream in StreamMap.Values)
			{
				stream.Dispose();
			}

			// Dispose does not raise Closed.
			IsDisposed = true;
		}
	}
}
