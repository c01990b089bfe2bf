using System;
using System.Collections.Generic;

namespace EVTARA.FIT.Communication.Adapters
{
	/// <summary>
	/// Gathers the bytes of a stream that arrive in arbitrary chunks (e.g. Bluetooth) into fixed-size messages.
	/// </summary>
	public class BufferedByteStreamAdapter : StreamAdapter<byte[], byte[]>
	{
		private readonly int _sendMessageSize;
		private readonly int _receiveMessageSize;
		private readonly List<byte> _received = new List<byte>();

		/// <summary>
		/// Initializes a new <see cref="BufferedByteStreamAdapter"/>.
		/// </summary>
		/// <param name="inner">The stream to adapt.</param>
		/// <param name="sendMessageSize">Sent messages are padded with zeros to a multiple of this size; 0 sends them as they are.</param>
		/// <param name="receiveMessageSize">Received bytes are raised in messages of this size; 0 raises them as they come.</param>
		public BufferedByteStreamAdapter(IMessageStream<byte[]> inner, int sendMessageSize, int receiveMessageSize)
		{
			_sendMessageSize = sendMessageSize;
			_receiveMessageSize = receiveMessageSize;
			AdaptProtected(inner);
		}

		public override void Send(byte[] msg)
		{
			if (_sendMessageSize > 0 && msg.Length % _sendMessageSize != 0)
			{
				Array.Resize(ref msg, (msg.Length / _sendMessageSize + 1) * _sendMessageSize);
			}

			InnerStream.Send(msg);
		}

		protected override void OnInnerMessageReceived(byte[] msg)
		{
			if (_receiveMessageSize <= 0)
			{
				RaiseOuterMessageReceived(msg);
				return;
			}

			var messages = new List<byte[]>();
			lock (_received)
			{
				_received.AddRange(msg);
				while (_received.Count >= _receiveMessageSize)
				{
					messages.Add(_received.GetRange(0, _receiveMessageSize).ToArray());
					_received.RemoveRange(0, _receiveMessageSize);
				}
			}

			foreach (var message in messages)
			{
				RaiseOuterMessageReceived(message);
			}
		}
	}
}
