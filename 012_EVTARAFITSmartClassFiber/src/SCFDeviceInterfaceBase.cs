using System;
using System.ComponentModel;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Device interface of an SCF device: interface messages sent go through an <see cref="SCFMessageProcessor"/> to the
    /// device's SCF binary message stream; the messages it makes of the device's replies are raised on an input processing thread.
    /// </summary>
    public class SCFDeviceInterfaceBase : IDeviceInterface
    {
        private SCFMessageProcessor _processor;
        private ThreadProcQueue<InterfaceMessage> _inputQueue;
        private bool _processVideoFrames = true;
        private string _modelInfo;
        /// <summary>
        /// Handlers subscribed through the events are also kept here, so that Attach can move them
        /// to a new stream on Reconnect.
        /// </summary>
        private CancelEventHandler _lostHeartbeat;
        private EventHandler _regainedHeartbeat;
        private EventHandler _connectionTypeChanged;
        private EventHandler<ExceptionEventArgs> _inputProcException;
        private EventHandler<ExceptionEventArgs> _outputProcException;

        /// <summary>
        /// Constructor dependent on commands to be sent as binary arrays.
        /// </summary>
        public SCFDeviceInterfaceBase(ISCFBinaryMsgStream msgStream)
        {
            // MsgStream is set before Attach, so Attach sees this stream as the current one; the
            // stored handlers are still null, so nothing is moved.
            MsgStream = msgStream;
            _modelInfo = msgStream.Model;
            SerialNumber = msgStream.SerialNumber;
            // Interface messages are raised on the queue's thread, not on the stream's.
            _inputQueue = new ThreadProcQueue<InterfaceMessage>(new Action<InterfaceMessage>(RaiseInterfaceMessageReceived));
            Attach(msgStream);
        }

        /// <summary>
        /// Constructor independent of commands to be sent.
        /// </summary>
        public SCFDeviceInterfaceBase(IMessageStream<byte[]> byteStream) : this(SCFBinaryMsgStream.Get(byteStream))
        {
        }

        public ISCFBinaryMsgStream MsgStream { get; private set; }

        /// <summary>
        /// Sends command lines and waits for their replies, beside the interface messages.
        /// </summary>
        public SCFStringMsgSynchronizer StringMsgSynchronizer
        {
            // _processor is set by Attach, which every constructor call reaches.
            get { return _processor.StringMsgSynchronizer; }
        }

        public HardwareID HardwareID
        {
            get { return MsgStream.HardwareID; }
        }

        public ConnectionType ConnectionType
        {
            get { return MsgStream.ConnectionType; }
        }

        public string SerialNumber { get; set; }

        /// <summary>
        /// False to drop the live video frames the device sends.
        /// </summary>
        public bool ProcessVideoFrames
        {
            get { return _processVideoFrames; }
            set
            {
                _processVideoFrames = value;
                // The value is kept in the field too, so a processor made by a later Attach gets
                // the same setting.
                _processor.ProcessVideoFrames = value;
            }
        }

        public void SetModelInfo(string modelInfo)
        {
            _modelInfo = modelInfo;
        }

        public event CancelEventHandler LostHeartbeat
        {
            // A handler goes to the current stream and is remembered for the next one after
            // Reconnect.
            add { _lostHeartbeat += value; MsgStream.LostHeartbeat += value; }
            remove { _lostHeartbeat -= value; MsgStream.LostHeartbeat -= value; }
        }

        public event EventHandler RegainedHeartbeat
        {
            add { _regainedHeartbeat += value; MsgStream.RegainedHeartbeat += value; }
            remove { _regainedHeartbeat -= value; MsgStream.RegainedHeartbeat -= value; }
        }

        public event EventHandler ConnectionTypeChanged
        {
            add { _connectionTypeChanged += value; MsgStream.ConnectionTypeChanged += value; }
            remove { _connectionTypeChanged -= value; MsgStream.ConnectionTypeChanged -= value; }
        }

        public event EventHandler<ExceptionEventArgs> InputProcException
        {
            add { _inputProcException += value; MsgStream.InputProcException += value; }
            remove { _inputProcException -= value; MsgStream.InputProcException -= value; }
        }

        public event EventHandler<ExceptionEventArgs> OutputProcException
        {
            add { _outputProcException += value; MsgStream.OutputProcException += value; }
            remove { _outputProcException -= value; MsgStream.OutputProcException -= value; }
        }

        /// <summary>
        /// Goes on over another stream to the same device: the byte stream that the given adapter presents.
        /// </summary>
        public void Reconnect(IDeviceIOStream ioStream)
        {
            // Input stops first, then the old processor is detached, the new stream attached, and
            // input resumes. The old stream is not disposed here.
            Disconnect();
            _processor.Detach(false);
            Attach(SCFBinaryMsgStream.Get(MiscUtils.Cast<MessageStreamAdapter>(ioStream).InnerStream));
            Connect();
        }

        #region IDeviceInterface implementation

        public event EventHandler<InterfaceMessageEventArgs> InterfaceMessageReceived;

        public event EventHandler Disconnected;

        public bool IsConnected { get; private set; }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// The connection string of the device's stream.
        /// </summary>
        public string ConnectionPathID
        {
            get { return MsgStream.ConnectionString; }
        }

        object IDeviceInterface.ConnectionPathID
        {
            get { return ConnectionPathID; }
        }

        public string ModelInfo
        {
            get { return _modelInfo; }
        }

        public object Discoverer { get; set; }

        /// <summary>
        /// Starts turning the device's messages into interface messages.
        /// </summary>
        public void Connect()
        {
            // A second Connect does nothing; the queue is not restarted.
            if (IsConnected)
            {
                return;
            }

            _inputQueue.Start();
            // Disconnect only pauses the queue, so Resume lets it run again after a reconnect.
            _inputQueue.Resume();
            IsConnected = true;
        }

        /// <summary>
        /// Stops turning the device's messages into interface messages; the stream stays open.
        /// </summary>
        public void Disconnect()
        {
            if (!IsConnected)
            {
                return;
            }

            // Cleared before the pause, so the processor's handler stops queuing new messages;
            // Disconnected is raised once per connection.
            IsConnected = false;
            _inputQueue.Pause();

            var handler = Disconnected;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Converts the message to the device's command and sends it.
        /// </summary>
        /// <returns>False if the interface is not connected.</returns>
        public bool SendInterfaceMessage(InterfaceMessage msg)
        {
            if (!IsConnected)
            {
                // When not connected, nothing is sent and no exception is thrown.
                return false;
            }

            _processor.Send(msg);
            return true;
        }

        public void Dispose()
        {
            // Disconnect raises Disconnected before teardown. Disposing the stream then fires its
            // Disposed handler, whose Disconnect returns at once.
            Disconnect();
            _inputQueue.Terminate();
            _processor.Detach(true);
            MsgStream.Dispose();
            IsDisposed = true;
        }

        #endregion

        /// <summary>
        /// Turns the stream's messages into interface messages, queued while connected.
        /// </summary>
        private void Attach(ISCFBinaryMsgStream msgStream)
        {
            if (MsgStream != null)
            {
                MsgStream.LostHeartbeat -= _lostHeartbeat;
                MsgStream.RegainedHeartbeat -= _regainedHeartbeat;
                MsgStream.ConnectionTypeChanged -= _connectionTypeChanged;
                MsgStream.InputProcException -= _inputProcException;
                MsgStream.OutputProcException -= _outputProcException;
            }
            MsgStream = msgStream;
            MsgStream.LostHeartbeat += _lostHeartbeat;
            MsgStream.RegainedHeartbeat += _regainedHeartbeat;
            MsgStream.ConnectionTypeChanged += _connectionTypeChanged;
            MsgStream.InputProcException += _inputProcException;
            MsgStream.OutputProcException += _outputProcException;
            // A stream disposed from elsewhere disconnects this interface.
            MsgStream.Disposed += (sender, e) => Disconnect();
            _processor = new SCFMessageProcessor(msgStream);
            _processor.ProcessVideoFrames = _processVideoFrames;
            _processor.MessageReceived += (sender, msg) =>
            {
                // Messages that arrive while disconnected are dropped, not queued.
                if (IsConnected)
                {
                    _inputQueue.Enqueue(msg);
                }
            };
        }

        private void RaiseInterfaceMessageReceived(InterfaceMessage msg)
        {
            var handler = InterfaceMessageReceived;
            if (handler != null)
            {
                handler(this, new InterfaceMessageEventArgs(msg));
            }
        }
    }
}
