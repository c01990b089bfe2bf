using System;
using System.IO;
using System.Net.Sockets;

namespace EVTARA.FIT.Communication.Streams
{
	/// <summary>
	/// A byte[] stream over a TCP connection to a remote address and port.
	/// Each chunk read from the socket is raised as one message; the stream disposes itself when the connection drops.
	/// </summary>
	public class TCPClientStream : PollingMessageStream<byte[]>
	{
		private readonly string _address;
		private readonly int _port;
		private readonly object _sendLock = new object();
		private TcpClient _client;
		private NetworkStream _stream;

		public TCPClientStream(string address, int port)
		{
			_address = address;
			_port = port;
			ReceiveBufferSize = 4096;

			ConnectionString = address + ":" + port;
			ConnectionType = ConnectionType.TCP;
		}

		/// <summary>
		/// Gets or sets the largest number of bytes raised in one message.
		/// </summary>
		public int ReceiveBufferSize { get; set; }

		/// <summary>
		/// Connects and starts reading.
		/// </summary>
		/// <exception cref="IOException">The connection could not be made.</exception>
		public void Start()
		{
			if (!Open())
			{
				throw new IOException("Could not connect to " + ConnectionString);
			}
		}

		protected override bool OpenImpl()
		{
			_client = new TcpClient();
			_client.Connect(_address, _port);
			_stream = _client.GetStream();
			return true;
		}

		protected override byte[] PollNext()
		{
			var buffer = new byte[ReceiveBufferSize];
			int count = _stream.Read(buffer, 0, buffer.Length);
			if (count <= 0)
			{
				throw new IOException(ConnectionString + " closed the connection.");
			}

			Array.Resize(ref buffer, count);
			return buffer;
		}

		public override void Send(byte[] msg)
		{
			lock (_sendLock)
			{
				_stream.Write(msg, 0, msg.Length);
			}
		}

		protected override void DisposeImpl()
		{
			base.DisposeImpl();

			if (_client != null)
			{
				_client.Close();
			}
		}
	}
}
