using System;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// A device interface over an <see cref="IDeviceIOStream"/>. Bytes read from the stream become device messages
	/// (the input stream adapter) and then interface messages (the message processor), which are raised on the input
	/// processing thread; interface messages sent are converted to device messages on the output processing thread
	/// and written to the stream.
	/// </summary>
	public class DefaultDeviceInterface : IDeviceInterface
	{
		protected IDeviceIOStream _ioStream;
		protected object _discoverer;
		protected string _modelInfo;

		private IInputStreamAdapter _inputAdapter;
		private IMessageProcessor _msgProcessor;
		private ThreadProcQueue<InterfaceMessage> _inputQueue;
		private ThreadProcQueue<InterfaceMessage> _outputQueue;

		public DefaultDeviceInterface(IDeviceIOStream ioStream, IInputStreamAdapter inputAdapter, IMessageProcessor msgProcessor)
		{
			_ioStream = ioStream;
			_inputAdapter = inputAdapter;
			_msgProcessor = msgProcessor;

			_inputQueue = new ThreadProcQueue<InterfaceMessage>(new Action<InterfaceMessage>(RaiseInterfaceMessageReceived));
			_inputQueue.ExceptionThrown += (sender, e) => RaiseException(InputProcException, e);
			_outputQueue = new ThreadProcQueue<InterfaceMessage>(new Action<InterfaceMessage>(_msgProcessor.ProcessMessage));
			_outputQueue.ExceptionThrown += (sender, e) => RaiseException(OutputProcException, e);

			_inputAdapter.DeviceMessageReceived += (sender, e) => _msgProcessor.ProcessMessage(e.Message);
			_msgProcessor.InterfaceMessageReady += (sender, e) => _inputQueue.Enqueue(e.Message);
			_msgProcessor.DeviceMessageReady += (sender, e) => _ioStream.Write(e.Message.Data, 0, e.Message.Data.Length);
		}

		#region IDeviceInterface implementation

		public event EventHandler<InterfaceMessageEventArgs> InterfaceMessageReceived;

		public event EventHandler Disconnected;

		/// <summary>
		/// Raised when the interface is connected to another stream (see <see cref="Reconnect"/>).
		/// </summary>
		public event EventHandler Reconnected;

		/// <summary>
		/// Raised when the input processing thread meets an exception; set Handled to go on.
		/// </summary>
		public event EventHandler<ExceptionEventArgs> InputProcException;

		/// <summary>
		/// Raised when the output processing thread meets an exception; set Handled to go on.
		/// </summary>
		public event EventHandler<ExceptionEventArgs> OutputProcException;

		public bool IsConnected { get; private set; }

		public bool IsDisposed { get; private set; }

		public object ConnectionPathID
		{
			get { return _ioStream.ConnectionPathID; }
		}

		public string ModelInfo
		{
			get { return _modelInfo; }
		}

		public object Discoverer
		{
			get { return _discoverer; }
		}

		/// <summary>
		/// Starts reading from the stream and the processing threads.
		/// </summary>
		public void Connect()
		{
			_inputAdapter.Adapt(_ioStream);
			_ioStream.Closed -= ioStream_Closed;
			_ioStream.Closed += ioStream_Closed;
			_ioStream.Open();

			_inputQueue.Start();
			_inputQueue.Resume();
			_outputQueue.Start();
			_outputQueue.Resume();
			IsConnected = true;
		}

		/// <summary>
		/// Stops reading from the stream and pauses the processing threads.
		/// </summary>
		public virtual void Disconnect()
		{
			if (!IsConnected)
			{
				return;
			}

			IsConnected = false;
			_ioStream.Closed -= ioStream_Closed;
			_inputAdapter.Adapt(null);
			_inputQueue.Pause();
			_outputQueue.Pause();

			var handler = Disconnected;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Queues the message to be converted and written to the device.
		/// </summary>
		/// <returns>False if the interface is not connected.</returns>
		public bool SendInterfaceMessage(InterfaceMessage msg)
		{
			if (!IsConnected)
			{
				return false;
			}

			_outputQueue.Enqueue(msg);
			return true;
		}

		public virtual void Dispose()
		{
			Disconnect();
			_ioStream.Close();
			_inputQueue.Terminate();
			_outputQueue.Terminate();
			IsDisposed = true;
		}

		#endregion

		/// <summary>
		/// Goes on over another stream to the same device, e.g. after the connection was lost; the stream left is closed.
		/// </summary>
		public void Reconnect(IDeviceIOStream ioStream)
		{
			IDeviceIOStream disconnectedStream = _ioStream;
			disconnectedStream.Closed -= ioStream_Closed;
			disconnectedStream.Close();

			_ioStream = ioStream;
			Connect();

			OnReconnected(disconnectedStream, ioStream);
		}

		protected virtual void OnReconnected(IDeviceIOStream disconnectedStream, IDeviceIOStream connectedStream)
		{
			var handler = Reconnected;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		private void RaiseInterfaceMessageReceived(InterfaceMessage msg)
		{
			var handler = InterfaceMessageReceived;
			if (handler != null)
			{
				handler(this, new InterfaceMessageEventArgs(msg));
			}
		}

		private void RaiseException(EventHandler<ExceptionEventArgs> handler, ExceptionEventArgs e)
		{
			if (handler != null)
			{
				handler(this, e);
			}
		}

		private void ioStream_Closed(object sender, EventArgs e)
		{
			Disconnect();
		}
	}
}
