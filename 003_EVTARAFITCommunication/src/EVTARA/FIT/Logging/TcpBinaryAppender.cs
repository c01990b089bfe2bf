/*
 * A log4net appender that serializes each logging event with BinaryFormatter and sends the bytes
 * over a TCP client stream. ActivateOptions replaces any earlier client, starts connecting on a
 * thread-pool thread and waits at most 500 ms. Append drops events until the connection succeeds
 * and again after the client is disposed, using the _isConnected flag it shares with
 * BackgroundConnect and the Disposed handler.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using log4net;
using log4net.Repository.Hierarchy;
using log4net.Appender;
using log4net.Layout;
using log4net.Core;
using log4net.Util;
using log4net.Repository;

using EVTARA.FIT.Communication.Streams;
using System.Threading;

namespace EVTARA.FIT.Logging
{
	public class TcpBinaryAppender : AppenderSkeleton
	{
		/// <summary>
		/// These fields are captured into the event before it is serialized.
		/// </summary>
		private static FixFlags _MyFix = FixFlags.Message | FixFlags.ThreadName | FixFlags.LocationInfo | FixFlags.Exception | FixFlags.Properties;
	
		private BinaryFormatter _serializer;
		private TCPClientStream _tcpClient;
		private bool _isConnected = false;
		private ManualResetEvent _connectWait = null;
		
		public string RemoteAddress { get; set; }

		public string RemotePort { get; set; }

		protected override void Append(LoggingEvent loggingEvent)
		{
			if (!_isConnected)
			{
				return;
			}

			loggingEvent.Fix = _MyFix;
			
			var ms = new MemoryStream();
			_serializer.Serialize(ms, loggingEvent);
			var buf = ms.ToArray();

			_tcpClient.Send(buf);
		}

		private void BackgroundConnect()
		{
			try
			{
				_tcpClient.Disposed += tcpClient_Disposed;
				_tcpClient.Start();
				_isConnected = true;
				// Wakes ActivateOptions early once connected. On failure the error only goes to
				// log4net's internal log and the appender stays silent.
				if (_connectWait != null) _connectWait.Set();
			}
			catch (Exception ex)
			{
				LogLog.Error(typeof(EVTARARollingFileAppender), "Error connecting to tcp server", ex);
			}
		}

		private void tcpClient_Disposed(object sender, EventArgs e)
		{
			_isConnected = false;
		}

		public override void ActivateOptions()
		{
			base.ActivateOptions();

			_serializer = new BinaryFormatter();

			if (_tcpClient != null)
			{
				_tcpClient.Disposed -= tcpClient_Disposed;
				_tcpClient.Dispose();
			}

			// Throws if RemotePort is missing or not a number, so RemoteAddress and RemotePort
			// must be set before activation.
			var ipPort = int.Parse(RemotePort);
			_tcpClient = new TCPClientStream(RemoteAddress, ipPort);

			_connectWait = new ManualResetEvent(false);

			ThreadPool.QueueUserWorkItem(state =>
			{
				BackgroundConnect();
			});

			// If connecting takes longer than 500 ms, activation returns anyway. Append starts
			// sending once BackgroundConnect sets the flag.
			_connectWait.WaitOne(500);
		}
	}

	
}
