using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.Communication.Adapters
{
	/// <summary>
	/// Routes incoming messages to the <see cref="IReceiveMessage{TMessage}.MessageReceived"/> event,
	/// and routes outgoing calls to <see cref="ISendMessage{TMessage}.Send"/> to one or more streams.
	/// </summary>
	public class StreamRouter<TMessage> : IMessageStream<TMessage>
	{
		#region Constructors

		/// <summary>
		/// Initializes a new <see cref="StreamRouter{TMessage}"/>.
		/// </summary>
		public StreamRouter()
		{
			_streamMap = new Dictionary<string, IMessageStream<TMessage>>();
			_inputs = new HashSet<string>();
			_outputs = new HashSet<string>();
			_syncLock = new object();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Specifies an inbound stream to receive incoming messages from via the <see cref="IReceiveMessage{TMessage}.MessageReceived"/> event.
		/// The previous stream, if any, is unsubscribed.
		/// </summary>
		/// <param name="name">Inbound stream name, or null to clear inbound streams.</param>
		public void SetInput(string name)
		{
			if (name != null && !StreamMap.ContainsKey(name))
				throw new ArgumentException(String.Format("\"{0}\" is not an existing stream name.", name), "name");

			lock (_syncLock) {
				_inputs.Clear();

				// Unsubscribes from every mapped stream, not only the previous inputs. Removing a
				// handler that was never attached does nothing, so this resets all subscriptions
				// before the new input is attached.
				foreach(IMessageStream<TMessage> stream in StreamMap.Values)
					stream.MessageReceived -= stream_MessageReceived;

				if (name != null) {
					_inputs.Add(name);
					OnInputAdded(name);
				}
			}
		}

		/// <summary>
		/// Specifies an output stream to send messages to via the <see cref="ISendMessage{TMessage}.Send"/> method.
		/// The previous stream, if any, is disconnected.
		/// </summary>
		/// <param name="name">Outbound stream name, or null to clear outbound streams.</param>
		public void SetOutput(string name)
		{
			if (name != null && !StreamMap.ContainsKey(name))
				throw new ArgumentException(String.Format("\"{0}\" is not an existing stream name.", name), "name");

			lock (_syncLock) {
				_outputs.Clear();

				if (name != null) {
					_outputs.Add(name);
				}

				_outputsArray = _outputs.ToArray();
			}
		}
		
		/// <summary>
		/// Specifies an additional inbound stream to receive incoming messages from via the <see cref="IReceiveMessage{TMessage}.MessageReceived"/> event.
		/// </summary>
		/// <param name="name">Inbound stream name.</param>
		public void AddInput(string name)
		{
			if (!StreamMap.ContainsKey(name))
				throw new ArgumentException(String.Format("\"{0}\" is not an existing stream name.", name), "name");

			lock (_syncLock) {
				// HashSet.Add returns false for a name already present, so a stream is never
				// subscribed twice and never delivers each message twice.
				if (_inputs.Add(name))
					OnInputAdded(name);
			}
		}

		/// <summary>
		/// Removes an input stream configuration added by <see cref="AddInput(string)"/> or <see cref="SetInput(string)"/>.
		/// </summary>
		/// <param name="name">Inbound stream name.</param>
		public void RemoveInput(string name)
		{
			if (!StreamMap.ContainsKey(name))
				throw new ArgumentException(String.Format("\"{0}\" is not an existing stream name.", name), "name");

			lock (_syncLock) {
				_inputs.Remove(name);
				OnInputRemoved(name);
			}
		}

		/// <summary>
		/// Specifies an additional output stream to send messages to via the <see cref="ISendMessage{TMessage}.Send"/> method.
		/// </summary>
		/// <param name="name">Outbound stream name.</param>
		public void AddOutput(string name)
		{
			if (!StreamMap.ContainsKey(name))
				throw new ArgumentException(String.Format("\"{0}\" is not an existing stream name.", name), "name");

			lock (_syncLock) {
				_outputs.Add(name);
				_outputsArray = _outputs.ToArray();
			}
		}

		/// <summary>
		/// Removes an output stream configuration added by <see cref="AddOutput(string)"/> or <see cref="SetOutput(string)"/>.
		/// </summary>
		/// <param name="name">Outbound stream name.</param>
		public void RemoveOutput(string name)
		{
			if (!StreamMap.ContainsKey(name))
				throw new ArgumentException(String.Format("\"{0}\" is not an existing stream name.", name), "name");

			lock (_syncLock) {
				_outputs.Remove(name);
				_outputsArray = _outputs.ToArray();
			}
		}

		/// <summary>
		/// Gets the currently configured inbound stream names.
		/// If a stream returns messages that are sent back via <see cref="ISendMessage{TMessage}.Send"/>,
		/// it is likely that the stream is also an outbound stream (see <see cref="Outputs"/>).
		/// </summary>
		public IEnumerable<string> Inputs
		{
			// Returns a copy, so callers can iterate while inputs change.
			get { return _inputs.ToList(); }
		}

		/// <summary>
		/// Gets the currently configured outbound stream names, to which <see cref="ISendMessage{TMessage}.Send"/> messages are sent.
		/// </summary>
		public IEnumerable<string> Outputs
		{
			get { return _outputs.ToList(); }
		}

		#endregion

		/// <summary>
		/// Gets the mapping between stream names and <see cref="IMessageStream{TMessage}"/> instances.
		/// </summary>
		protected IDictionary<string, IMessageStream<TMessage>> StreamMap
		{
			get { return _streamMap; }
		}

		/// <summary>
		/// Adds a stream.
		/// </summary>
		/// <param name="name">The stream name.</param>
		/// <param name="stream">The stream to map to the stream name.</param>
		public virtual void AddStream(string name, IMessageStream<TMessage> stream)
		{
			// Dictionary.Add throws on a duplicate name. A new stream is neither an input nor an
			// output until it is added as one.
			StreamMap.Add(name, stream);
		}

		/// <summary>
		/// Removes a stream by name.
		/// </summary>
		/// <param name="name">The name of the stream to remove.</param>
		/// <returns>True if the stream was removed; else false.</returns>
		public virtual bool RemoveStream(string name)
		{
			// Must unsubscribe before the map entry is removed, because OnInputRemoved indexes
			// StreamMap[name] and would throw once the name is gone. Unknown names skip this and
			// make the method return false.
			if (StreamMap.ContainsKey(name))
				OnInputRemoved(name);

			lock (_syncLock) {
				_inputs.Remove(name);
				_outputs.Remove(name);
			}
			return StreamMap.Remove(name);
		}

		/// <summary>
		/// Gets the names of all streams in this instance.
		/// </summary>
		public IEnumerable<string> StreamNames { get { return StreamMap.Keys; } }
		
		/// <summary>
		/// Gets the number of streams in this instance.
		/// </summary>
		public int StreamCount { get { return StreamMap.Count; } }

		/// <summary>
		/// Gets the stream with the specified name.
		/// </summary>
		/// <param name="name">The name of the stream to get.</param>
		/// <returns>The stream associated with the specified name, or null if no such stream exists.</returns>
		public IMessageStream<TMessage> GetStream(string name)
		{
			IMessageStream<TMessage> stream;
			StreamMap.TryGetValue(name, out stream);
			return stream;
		}

		private void OnInputAdded(string name)
		{
			StreamMap[name].MessageReceived += stream_MessageReceived;
		}

		private void OnInputRemoved(string name)
		{
			StreamMap[name].MessageReceived -= stream_MessageReceived;
		}
		
		/// <summary>
		/// Handlers are invoked one by one with the router as sender, so subscribers see this
		/// instance rather than the inner stream that raised the message. The local copy keeps a
		/// concurrent unsubscribe from nulling the event between the check and the calls.
		/// </summary>
		private void stream_MessageReceived(object sender, TMessage msg)
		{
			var evt = MessageReceived;
			if (evt != null)
			{
				foreach (EventHandler45<TMessage> handler in evt.GetInvocationList())
				{
					handler(this, msg);
				}
			}
		}

		/// <summary>
		/// Gets the device connection string.
		/// </summary>
		public virtual string ConnectionString
		{
			// With streams whose connection strings are "COM1" and "COM2", this yields "COM1,
			// COM2". With no streams, it yields an empty string.
			get { return String.Join(", ", _streamMap.Values.Select((m) => m.ConnectionString)); }
		}

		/// <summary>
		/// Gets the communication type.
		/// </summary>
		public virtual ConnectionType ConnectionType
		{
			get
			{
				ConnectionType result = ConnectionType.None;

				// Flags from all streams are OR-ed together. With no streams, the result stays
				// None.
				foreach (IMessageStream stream in _streamMap.Values)
				{
					result |= stream.ConnectionType;
				}

				return result;
			}
		}

		/// <summary>
		/// Always succeeds; the router itself has no connection to open.
		/// </summary>
		public bool Open()
		{
			return true;
		}

		/// <summary>
		/// Determines whether this instance is open.
		/// </summary>
		/// <returns>True if the instance is open; else false.</returns>
		public bool IsOpen
		{
			get { return true; }
		}

		/// <summary>
		/// Gets whether this instance is disposed.
		/// </summary>
		public bool IsDisposed
		{
			get;
			protected set;
		}

		/// <summary>
		/// Occurs when this instance is disposed.
		/// </summary>
		public event EventHandler Disposed;

		/// <summary>
		/// Gets a collection of special properties that are supported by this instance.
		/// Property names are the dictionary keys.
		/// Each property specifies a named value.
		/// </summary>
		public IDictionary<string, object> Properties
		{
			get {
				// Created on first access only.
				if (_properties == null) {
					_properties = new Dictionary<string, object>();
				}

				return _properties;
			}
		}

		/// <summary>
		/// Dispose of all resources.
		/// </summary>
		public void Dispose()
		{
			if (IsDisposed)
				return;

			// Iterates over a copy, so the loop does not depend on the map staying unchanged while
			// streams dispose.
			foreach (IMessageStream<TMessage> stream in _streamMap.Values.ToArray())
			{
				stream.Dispose();
			}

			// Set before Disposed is raised, so handlers see the instance as disposed. A second
			// call returns early at the top.
			IsDisposed = true;

			var disposed = Disposed;
			if (disposed != null)
			{
				disposed(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Sends the specified message.
		/// </summary>
		/// <param name="msg">The message to send.</param>
		public void Send(TMessage msg)
		{
			lock (_syncLock) {
				for (int i = 0; i < _outputsArray.Length; ++i) {
					IMessageStream<TMessage> stream = null;
					// TryGetValue skips names in the snapshot whose stream is no longer mapped.
					// The lock is held across each Send, so configuration changes wait until
					// sending finishes.
					if (_streamMap.TryGetValue(_outputsArray[i], out stream)) {
						stream.Send(msg);
					}
				}
			}
		}

		/// <summary>
		/// Occurs when a message is received.
		/// </summary>
		public event EventHandler45<TMessage> MessageReceived;

		/// <summary>
		/// Unsubscribes to all inbound stream's <see cref="IReceiveMessage{TMessage}.MessageReceived"/> event.
		/// </summary>
		/// <param name="recursive">If true, also detach all streams and their underlying streams.</param>
		public void Detach(bool recursive = true)
		{
			IMessageStream<TMessage>[] streams;
			lock (_syncLock) {
				// The snapshot is taken under the lock, but nested detaching runs after the lock
				// is released, against streams already cleared from the map.
				streams = _streamMap.Values.ToArray();

				foreach (IMessageStream<TMessage> stream in streams)
					stream.MessageReceived -= stream_MessageReceived;

				_inputs.Clear();
				_outputs.Clear();
				_outputsArray = new string[0];
				_streamMap.Clear();
			}

			if (recursive)
			{
				foreach (IDetachable detachable in streams.OfType<IDetachable>())
				{
					detachable.Detach(recursive);
				}
			}
		}

		#region Fields

		private IDictionary<string, IMessageStream<TMessage>> _streamMap;
		private ISet<string> _inputs;
		private ISet<string> _outputs;
		/// <summary>
		/// Starts empty so Send works before any output is configured. It is replaced rather than
		/// modified, and Send reads it as a snapshot of _outputs.
		/// </summary>
		private string[] _outputsArray = new string[0];
		private object _syncLock;
		private IDictionary<string, object> _properties;

		#endregion
	}
}
