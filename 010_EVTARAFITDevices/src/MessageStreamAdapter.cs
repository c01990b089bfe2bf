using System;
using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Presents a byte message stream (<see cref="IMessageStream{T}"/> of byte[]) as an <see cref="IDeviceIOStream"/>:
	/// each message received is read data, each write is sent as one message.
	/// </summary>
	public abstract class MessageStreamAdapter : IDeviceIOStream
	{
		private IMessageStream<byte[]> _innerStream;

		/// <summary>
		/// Gets the stream this object adapts.
		/// </summary>
		public IMessageStream<byte[]> InnerStream
		{
			get { return _innerStream; }
		}

		/// <summary>
		/// Adapts the stream from now on (and no more the one before).
		/// </summary>
		protected void Adapt(IMessageStream<byte[]> innerStream)
		{
			if (_innerStream != null)
			{
				_innerStream.MessageReceived -= innerStream_MessageReceived;
				_innerStream.Disposed -= innerStream_Disposed;
			}

			_innerStream = innerStream;

			if (_innerStream != null)
			{
				_innerStream.MessageReceived += innerStream_MessageReceived;
				_innerStream.Disposed += innerStream_Disposed;
			}
		}

		#region IDeviceIOStream implementation

		public event EventHandler<DataEventArgs> DataRead;

		/// <summary>
		/// Raised when the adapted stream is closed (disposed).
		/// </summary>
		public event EventHandler Closed;

		public void Open()
		{
			_innerStream.Open();
		}

		/// <summary>
		/// Closes the adapted stream: a message stream is closed by disposing of it.
		/// </summary>
		public void Close()
		{
			_innerStream.Dispose();
		}

		public bool IsOpen
		{
			get { return _innerStream != null && _innerStream.IsOpen; }
		}

		public bool IsDisposed { get; private set; }

		public virtual object ConnectionPathID
		{
			get { return _innerStream.ConnectionString; }
		}

		public void Write(byte[] bytes, int startIndex, int length)
		{
			byte[] msg = bytes;
			if (startIndex != 0 || length != bytes.Length)
			{
				msg = new byte[length];
				Array.Copy(bytes, startIndex, msg, 0, length);
			}
			_innerStream.Send(msg);
		}

		/// <summary>
		/// Nothing is kept back: <see cref="Write"/> sends each message whole, at once.
		/// </summary>
		public void FlushBuffers()
		{
		}

		public void Dispose()
		{
			Close();
			IsDisposed = true;
		}

		#endregion

		private void innerStream_MessageReceived(object sender, byte[] msg)
		{
			var handler = DataRead;
			if (handler != null)
			{
				handler(this, new DataEventArgs(msg));
			}
		}

		private void innerStream_Disposed(object sender, EventArgs e)
		{
			var handler = Closed;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
