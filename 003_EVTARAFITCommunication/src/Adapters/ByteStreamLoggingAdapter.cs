using System;
using System.Linq;
using System.Text;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Communication.Adapters
{
	/// <summary>
	/// Passes byte[] messages through unchanged and traces each one sent and received.
	/// </summary>
	public class ByteStreamLoggingAdapter : StreamAdapter<byte[], byte[]>
	{
		private readonly ILogger _logger;

		/// <summary>
		/// Initializes a new <see cref="ByteStreamLoggingAdapter"/>.
		/// </summary>
		/// <param name="inner">The stream to adapt.</param>
		/// <param name="name">The logger name, also the default message prefix.</param>
		public ByteStreamLoggingAdapter(IMessageStream<byte[]> inner, string name)
		{
			_logger = LoggingService.GetLogger(name);
			LoggedMessagePrefix = name + ": ";
			IsEnabled = true;
			AdaptProtected(inner);
		}

		/// <summary>
		/// Gets or sets whether messages are logged.
		/// </summary>
		public bool IsEnabled { get; set; }

		/// <summary>
		/// Gets or sets whether messages are logged as hex bytes rather than ASCII text.
		/// </summary>
		public bool FormatAsHex { get; set; }

		/// <summary>
		/// Gets or sets whether messages holding bytes other than printable ASCII are left out of the log.
		/// </summary>
		public bool FilterNonASCIIArrays { get; set; }

		/// <summary>
		/// Gets or sets the number of bytes logged per message; 0 logs all.
		/// </summary>
		public int MaxArrayLength { get; set; }

		/// <summary>
		/// Gets or sets the characters trimmed from both ends of text messages.
		/// </summary>
		public char[] TrimChars { get; set; }

		/// <summary>
		/// Gets or sets the text put before each logged message.
		/// </summary>
		public string LoggedMessagePrefix { get; set; }

		/// <summary>
		/// Gets or sets a function that returns false for messages not to log.
		/// </summary>
		public Func<byte[], bool> FilterFunction { get; set; }

		public override void Send(byte[] msg)
		{
			Log("Write: ", msg);
			InnerStream.Send(msg);
		}

		protected override void OnInnerMessageReceived(byte[] msg)
		{
			Log("Read:  ", msg);
			RaiseOuterMessageReceived(msg);
		}

		private void Log(string direction, byte[] msg)
		{
			if (!IsEnabled || msg == null)
				return;
			if (FilterFunction != null && !FilterFunction(msg))
				return;
			if (FilterNonASCIIArrays && msg.Any(b => (b < 0x20 || b > 0x7E) && b != '\r' && b != '\n' && b != '\t'))
				return;

			int length = MaxArrayLength > 0 ? Math.Min(MaxArrayLength, msg.Length) : msg.Length;
			string text;
			if (FormatAsHex)
			{
				text = BitConverter.ToString(msg, 0, length).Replace('-', ' ');
			}
			else
			{
				text = Encoding.ASCII.GetString(msg, 0, length);
				if (TrimChars != null)
					text = text.Trim(TrimChars);
			}

			_logger.Trace(LoggedMessagePrefix + direction + text);
		}
	}
}
