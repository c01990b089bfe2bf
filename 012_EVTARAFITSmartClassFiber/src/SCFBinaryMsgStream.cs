/*
 * Adapts a raw byte stream into a stream of framed SCF binary messages, and Get hands out one
 * shared adapter per connection string from a static map guarded by _SLock. Incoming bytes pass
 * through a logging adapter, a queued adapter and a parser before reaching OnInnerMessageReceived,
 * which logs, raises the outer event and returns the payload buffer to the pool; outgoing messages
 * go back down the same chain through Send. An optional diagnostic window mirrors text traffic,
 * while trace logging and an optional message logger record both directions. A timer-driven
 * heartbeat sends echo pulses and compares the last received data with the last pulse; after two
 * consecutive misses it raises LostHeartbeat and, unless the event is canceled, disposes the
 * stream.
 */
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Adapters;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Timers;

using EVTARA.FIT.DotNetCommons.Threading;

namespace EVTARA.FIT.SmartClassFiber
{

    public class SCFBinaryMsgStream : StreamAdapter<SCFBinaryMessage, SCFBinaryMessage>, ISCFBinaryMsgStream
    {
        #region Fields
        private static readonly ILogger Logger = LoggingService.GetLogger(typeof(SCFBinaryMsgStream));
        private static readonly byte[] NOPBytes = Encoding.ASCII.GetBytes("\rNOP\r");

        /// <summary>
        /// Maps each connection string to its live adapter; every read and write happens under
        /// _SLock, including the removals made by OnDispose and Detach.
        /// </summary>
        private static Dictionary<string, SCFBinaryMsgStream> _StreamMap = new Dictionary<string, SCFBinaryMsgStream>();
        private static object _SLock = new object();

        private IMessageStream<byte[]> _innerByteStream;
        private ByteStreamLoggingAdapter _loggingAdapter;
        private QueuedStreamAdapter<byte[]> _queuedAdapter;
        private SCFByteStreamParser _parser;

        private string _connectionString;
        private ConnectionType _connectionType;
        private SmartFiberDiag _diagWindow;

        private EVTARA.FIT.Devices.HardwareID _hardwareID;
        private SCFDeviceType _deviceType = SCFDeviceType.Unknown;

        private static bool _IsDiagWindowEnabled = true;

        private static bool _IsTraceLoggingEnabled_Global = true;
        private bool _isTraceLoggingEnabled = true;

        // heartbeat pulse variables
        private Timer _pulseTimer;
        private bool _heartbeatEnabled;
        private bool _heartbeatPaused;
        /// <summary>
        /// Counts consecutive timer checks in which nothing arrived; it goes back to 0 when data
        /// shows up, when the heartbeat is enabled or unpaused, or when a LostHeartbeat is
        /// canceled.
        /// </summary>
        private int _skippedHeartbeatCount;
        private const int MaxSkippedHeartbeats = 2;
        private static readonly byte[] PulseBytes = Encoding.UTF8.GetBytes("\rECH HB\r");
        private int _heartbeatIntervalMS = 1500; // Default to 1.5 seconds between sends
        /// <summary>
        /// Environment.TickCount values in milliseconds; _lastMsgReceivedTime is written both by
        /// the raw byte event and by the parsed message handler, so any incoming data counts as a
        /// sign of life.
        /// </summary>
        private int _lastPulseTime;
        private int _lastMsgReceivedTime;
        #endregion



        #region Constructors

        /// <summary>
        /// Returns the existing adapter for the byte stream's connection string, or builds and
        /// registers one; Disposed is subscribed only on first creation, so the adapter is torn
        /// down together with that byte stream. Two byte stream objects sharing a connection string
        /// get the same instance.
        /// </summary>
        public static SCFBinaryMsgStream Get(IMessageStream<byte[]> byteStream)
        {
            SCFBinaryMsgStream stream = null;

            lock (_SLock)
            {
                if (_StreamMap.ContainsKey(byteStream.ConnectionString))
                {
                    stream = _StreamMap[byteStream.ConnectionString];
                    return stream;
                }

                else
                {
                    stream = new SCFBinaryMsgStream(byteStream);
                    byteStream.Disposed += byteStream_Disposed;
                    _StreamMap.Add(byteStream.ConnectionString, stream);
                }
            }

            return stream;
        }

        /// <summary>
        /// Unsubscribes first so this runs once per stream, then disposes and unmaps the adapter.
        /// Dispose reaches OnDispose, which takes _SLock again on the same thread (Monitor locks
        /// are reentrant) and already removes the entry, so the Remove that follows just returns
        /// false.
        /// </summary>
        private static void byteStream_Disposed(object sender, EventArgs e)
        {
            var byteStream = (IMessageStream<byte[]>)sender;
            byteStream.Disposed -= byteStream_Disposed;

            var connectionString = byteStream.ConnectionString;
            lock (_SLock)
            {
                if (_StreamMap.ContainsKey(connectionString))
                {
                    _StreamMap[connectionString].Dispose();
                    _StreamMap.Remove(connectionString);
                }
            }
        }

        /// <summary>
        /// The array is copied under the lock, so callers can enumerate it while streams are added
        /// or removed.
        /// </summary>
        public static SCFBinaryMsgStream[] GetAllStreams()
        {
            SCFBinaryMsgStream[] streams = null;

            lock (_SLock)
            {
                streams = _StreamMap.Values.ToArray();
            }

            return streams;
        }

        /// <summary>
        /// Builds the chain byteStream → logging adapter → queued adapter → parser and adopts the
        /// parser as inner stream through AdaptProtected, so parsed messages arrive at
        /// OnInnerMessageReceived. The direct MessageReceived subscription on the raw stream feeds
        /// the heartbeat's received time independently of parsing.
        /// </summary>
        private SCFBinaryMsgStream(IMessageStream<byte[]> byteStream)
        {
            // Set up the message stream chain
            _innerByteStream = byteStream;
            _innerByteStream.MessageReceived += innerByteStream_MessageReceived;

            // Hex logging of raw bytes is configured here but left disabled; turning IsEnabled on
            // applies these settings.
            _loggingAdapter = new ByteStreamLoggingAdapter(byteStream, byteStream.ConnectionString ?? "NULL");
            _loggingAdapter.TrimChars = new[] { '\r', '\n' };
            _loggingAdapter.FormatAsHex = true;
            _loggingAdapter.FilterNonASCIIArrays = true;
            _loggingAdapter.MaxArrayLength = 256;
            _loggingAdapter.IsEnabled = false;

            _queuedAdapter = new QueuedStreamAdapter<byte[]>(_loggingAdapter);
            _parser = new SCFByteStreamParser(_queuedAdapter);

            _connectionString = byteStream.ConnectionString;
            _connectionType = byteStream.ConnectionType;
            // Progress messages are parsed only on Bluetooth links.
            _parser.EnableProgressMessages = (_connectionType == ConnectionType.Bluetooth);

            AdaptProtected(_parser);

            // The window is created asynchronously through the thread marshaller, so _diagWindow
            // can still be null right after construction; every use below checks for null.
            if (IsDiagWindowEnabled)
            {
                ThreadMarshallerService.GetThreadMarshaller().InvokeAsync(() =>
                {
                    this._diagWindow = new SmartFiberDiag();
                    _diagWindow.MsgStream = this;
                });
            }

            // The hardware ID is taken from the byte stream's property bag only when present and
            // of the right type; otherwise it stays default.
            if (byteStream.Properties != null && byteStream.Properties.ContainsKey("HardwareID"))
            {
                var hardwareObj = byteStream.Properties["HardwareID"];
                if (hardwareObj is EVTARA.FIT.Devices.HardwareID)
                    this._hardwareID = (EVTARA.FIT.Devices.HardwareID)hardwareObj;
            }
        }

        /// <summary>
        /// Records raw arrivals even before they form a complete message, so a long transfer still
        /// counts as a response for the heartbeat.
        /// </summary>
        private void innerByteStream_MessageReceived(object sender, byte[] msg)
        {
            _lastMsgReceivedTime = Environment.TickCount;
        }
        #endregion



        #region Properties
        public bool QueueSentMessages
        {
            get { return _queuedAdapter.QueueSentMessages; }
            set { _queuedAdapter.QueueSentMessages = value; }
        }

        public override string ConnectionString
        {
            get { return _connectionString; }
        }

        public override ConnectionType ConnectionType
        {
            get { return _connectionType; }
        }
        #endregion


        #region StreamAdapter overrides
        /// <summary>
        /// The payload array goes back to ByteArrayPool once the outer handlers return, so a
        /// subscriber that keeps the payload must copy it inside its handler.
        /// </summary>
        protected override void OnInnerMessageReceived(SCFBinaryMessage msg)
        {
            LogIncomingMessage(msg);

            RaiseOuterMessageReceived(msg);
            _lastMsgReceivedTime = Environment.TickCount;

            ByteArrayPool.Release(msg.Payload);
        }

        public override void Send(SCFBinaryMessage msg)
        {
            LogOutgoingMessage(msg);

            if (msg == null) throw new ArgumentNullException("msg");

            // With no inner stream the message is only logged and a warning written; nothing is
            // sent.
            if (InnerStream == null)
            {
                Logger.Warn("Cannot send message because InnerStream is null.");
                return;
            }

            InnerStream.Send(msg);

            // Example: a 128-byte payload (128 % 64 == 0) is followed by a NOP frame, as is an
            // empty payload; the NOP itself is 5 bytes long, so the recursive Send does not add
            // another.
            if (msg.Payload.Length % 64 == 0)
            {
                Send(new SCFBinaryMessage(0, NOPBytes));
            }
        }

        /// <summary>
        /// Forwards exceptions raised while the queued adapter processes received data.
        /// </summary>
        public event EventHandler<EVTARA.FIT.DotNetCommons.ExceptionEventArgs> InputProcException
        {
            add { _queuedAdapter.ReceiveQueueException += value; }
            remove { _queuedAdapter.ReceiveQueueException -= value; }
        }

        /// <summary>
        /// Forwards exceptions raised while the queued adapter processes data to be sent.
        /// </summary>
        public event EventHandler<EVTARA.FIT.DotNetCommons.ExceptionEventArgs> OutputProcException
        {
            add { _queuedAdapter.SendQueueException += value; }
            remove { _queuedAdapter.SendQueueException -= value; }
        }
        #endregion


        #region Logging

        /// <summary>
        /// Read only in the constructor, so a change affects adapters created afterwards, not
        /// existing ones.
        /// </summary>
        public static bool IsDiagWindowEnabled { 
            
            get 
            { 
                return _IsDiagWindowEnabled; 
            }
            set 
            { 
                _IsDiagWindowEnabled = value;
            } 
        }

        /// <summary>
        /// If true, standard tracing is logged in addition to any output to the Diag window.
        /// This setting overrides the per-instance setting.
        /// </summary>
        public static bool IsTraceLoggingEnabled_Global
        {
            get
            {
                return _IsTraceLoggingEnabled_Global;
            }
            set
            {
                _IsTraceLoggingEnabled_Global = value;
            }
        }

        /// <summary>
        /// Trace output needs both this flag and the global one to be true.
        /// </summary>
        public bool IsTraceLoggingEnabled
        {
            get
            {
                return _isTraceLoggingEnabled;
            }
            set
            {
                _isTraceLoggingEnabled = value;
            }
        }

        /// <summary>
        /// Chooses what to record for an incoming message: the header, when it is a byte or ushort,
        /// gives the kind; any other header type counts as 0 and gets no summary.
        /// </summary>
        private void LogIncomingMessage(SCFBinaryMessage msg)
        {
            if (msg == null || msg.Payload == null) return;

            ushort msgType = 0;
            if (msg.Header is byte)
            {
                msgType = (byte) msg.Header;
            }
            else if (msg.Header is ushort)
            {
                msgType = (ushort) msg.Header;
            }

            // Kind 86 is dropped before any diag, trace or message-logger output.
            if (msgType == 86) // 'V'
            {
                return;
            }

            string msgAsString = null;

            // For responses, write to the Diag window
            if (msgType == 78 || msgType == 84) //(byte)'N' or (byte)'T' for NAKs and Text messages)
            {
                // NAK and text payloads are decoded as ASCII for the window; the echo reply to a
                // heartbeat pulse returns early, so it reaches neither trace nor MessageLogger.
                msgAsString = Encoding.ASCII.GetString(msg.Payload).Trim();

                bool filterHeartbeatAck = true;
                if (msgAsString == "ECH = HB" && filterHeartbeatAck)
                {
                    return;
                }
                else if (_diagWindow != null)
                {
                    _diagWindow.WriteOutput(msgAsString);
                }
            }

            if (IsTraceLoggingEnabled && IsTraceLoggingEnabled_Global)
            {
                // Binary kinds replace the text with a size summary; unlisted kinds keep the
                // decoded text from above, or null, in which case nothing is traced. Because the
                // summaries are built only inside this block, binary kinds reach MessageLogger
                // only while both trace flags are on.
                switch (msgType)
                {
                    case (byte)'S':
                        msgAsString = string.Format("[StillImage: {0} bytes]", msg.Payload.Length);
                        break;
                    case (byte)'F':
                        msgAsString = string.Format("[FeatureMap: {0} bytes]", msg.Payload.Length);
                        break;
                    case (byte)'I':
                        msgAsString = string.Format("[InspectionReport: {0} bytes]", msg.Payload.Length);
                        break;
                    case (byte)'L':
                        // Byte 0 is the file type and bytes 1 to 13 a NUL-padded name. Example: a
                        // 40-byte payload whose bytes 1 to 13 hold "LOG.TXT" then zeros logs Name
                        // = "LOG.TXT"; a payload shorter than 14 bytes logs "<unknown>".
                        byte fileType = 0;
                        if (msg.Payload.Length > 0) fileType = msg.Payload[0];
                        string fileName = "<unknown>";
                        if (msg.Payload.Length >= 14)
                        {
                            fileName = Encoding.UTF8.GetString(msg.Payload, 1, 13);
                            if (fileName.IndexOf('\0') >= 0)
                                fileName = fileName.Substring(0, fileName.IndexOf('\0'));
                        }
                        msgAsString = string.Format("[FileMessage: {0} bytes. Type = 0x{1:X2}, Name = \"{2}\"]", msg.Payload.Length, fileType, fileName);
                        break;
                    case (byte)'P':
                        msgAsString = string.Format("[PowerMeterData: {0} bytes]", msg.Payload.Length);
                        break;
                }

                if (msgAsString != null)
                {
                    Logger.Trace(ConnectionString + ": Read:  " + msgAsString);
                }
            }

            if (MessageLogger != null && msgAsString != null)
            {
                // The kind is narrowed to a byte for the logger.
                MessageLogger.LogReceivedMessage(ConnectionString, msgAsString, (byte)msgType, msg.Payload);
            }
        }

        /// <summary>
        /// Upload payloads are summarized by size; everything else is decoded as ASCII and trimmed,
        /// which lets the outgoing heartbeat pulse be recognized below.
        /// </summary>
        private void LogOutgoingMessage(SCFBinaryMessage msg)
        {
            if (msg == null || msg.Payload == null) return;

            string msgAsString = null;
            if (msg.Header == "UploadPayload")
            {
                msgAsString = string.Format("[Upload: {0} bytes]", msg.Payload.Length);
            }
            else
            {
                msgAsString = Encoding.ASCII.GetString(msg.Payload).Trim();
            }

            bool filterHeartbeat = true;
            // Outgoing pulses are kept out of the window, the trace and MessageLogger, matching
            // the filter on their replies.
            if (msgAsString == "ECH HB" && filterHeartbeat)
            {
                return;
            }
            else if (_diagWindow != null)
            {
                _diagWindow.WriteOutgoingOutput(msgAsString);
            }

            if (IsTraceLoggingEnabled && IsTraceLoggingEnabled_Global)
            {
                Logger.Trace(ConnectionString + ": Write: " + msgAsString);
            }

            if (MessageLogger != null)
            {
                MessageLogger.LogSentMessage(ConnectionString, msgAsString, msg.Header, msg.Payload);
            }
            
        }

        /// <summary>
        /// Does nothing while the window has not been created or diag windows are disabled.
        /// </summary>
        public void ShowDiagWindow(bool show)
        {
            if (show)
            {
                if (this._diagWindow != null) _diagWindow.Show();
            }
            else
            {
                if (this._diagWindow != null) _diagWindow.Hide();
            }
        }

        internal SmartFiberDiag DiagWindow
        {
            get
            {
                return _diagWindow;
            }
        }

        public ISCFMessageLogger MessageLogger { get; set; }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// A loaded window is disposed on its own thread through BeginInvoke, because Dispose can
        /// be reached from the heartbeat timer thread. The stream is then unmapped, the timer
        /// stopped, the raw subscription removed and the queued adapter disposed.
        /// </summary>
        protected override void OnDispose()
        {
            if (_diagWindow != null)
            {
                if (_diagWindow.IsLoaded)
                    _diagWindow.BeginInvoke(new Action<IDisposable>(d => { d.Dispose(); }), _diagWindow);
                else
                    _diagWindow.Dispose();

                _diagWindow = null;
            }

            lock (_SLock)
            {
                _StreamMap.Remove(ConnectionString);
            }

            // Last thing we do is stop our heartbeat.
            if (_pulseTimer != null)
            {
                _pulseTimer.Stop();
                _pulseTimer.Dispose();
                _pulseTimer = null;
            }

            if (_innerByteStream != null)
            {
                _innerByteStream.MessageReceived -= innerByteStream_MessageReceived;
            }

            if (_queuedAdapter != null)
                _queuedAdapter.Dispose();
        }
        #endregion
        #region IDetachable Members

        /// <summary>
        /// With the map entry gone, a later Get for the same connection string builds a fresh
        /// adapter instead of returning this detached one.
        /// </summary>
        public override void Detach(bool recursive = true)
        {
            base.Detach(recursive);

            lock (_SLock)
            {
                _StreamMap.Remove(ConnectionString);
            }
        }


        public IMessageStream<byte[]> InnerByteStream
        {
            get
            {
                return _innerByteStream;
            }
        }

        public string Model { get; internal set; }

        public string SerialNumber { get; internal set; }
        public SCFDeviceType DeviceType
        {
            get { return _deviceType; }
            // Setting the type also refreshes the diag window title when a window exists.
            internal set
            {
                _deviceType = value;

                if (DiagWindow != null)
                    DiagWindow.UpdateTitle();
            }
        }

        public Version FirmwareVersion { get; internal set; }

        /// <summary>
        /// Reading the calibration date through IDeviceInfo always throws.
        /// </summary>
        DateTime? Devices.IDeviceInfo.CalibrationDate
        {
            get { throw new NotSupportedException(); }
        }

        #endregion

        #region Heartbeat stuff

        public bool IsNotResponding { get; internal set; }

        /// <summary>
        /// Raised when SCF code did not receive a heartbeat within the allowed time
        /// period. When raised, events are not canceled by default. If the event is canceled,
        /// the SCF library will continue to attempt sending heartbeat pulses; otherwise
        /// this stream is disposed (the connection will be severed).
        /// </summary>
        public event CancelEventHandler LostHeartbeat;

        /// <summary>
        /// Raised when SCF code receives messages again after one or more heartbeat
        /// pulses were skipped.
        /// </summary>
        public event EventHandler RegainedHeartbeat;


        /// <summary>
        /// Enabling creates the timer on first use with the current interval, resets the miss
        /// count, starts the timer and sends one pulse at once; disabling only stops the timer,
        /// which is kept for reuse.
        /// </summary>
        public bool IsHeartbeatEnabled
        {
            get { return _heartbeatEnabled; }
            set
            {
                if (_heartbeatEnabled != value)
                {
                    _heartbeatEnabled = value;

                    if (_heartbeatEnabled)
                    {
                        if (_pulseTimer == null)
                        {
                            _pulseTimer = new Timer(HeartbeatIntervalMS);
                            _pulseTimer.Elapsed += pulseTimer_Elapsed;
                        }
                        
                        _skippedHeartbeatCount = 0;
                        _pulseTimer.Start();
                        SendPulse();
                    }
                    else
                    {
                        _pulseTimer.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Pausing stops the timer and unpausing restarts it with a fresh pulse, but only while the
        /// heartbeat is enabled; otherwise only the flag changes.
        /// </summary>
        public bool IsHeartbeatPaused
        {
            get { return _heartbeatPaused; }
            set
            {
                if (_heartbeatPaused != value)
                {
                    _heartbeatPaused = value;

                    // Only do anything if heartbeat is enabled
                    if (_heartbeatEnabled && _pulseTimer != null)
                    {
                        if (_heartbeatPaused)
                        {
                            _pulseTimer.Stop();
                        }
                        else
                        {
                            _skippedHeartbeatCount = 0;
                            _pulseTimer.Start();
                            SendPulse();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Example: going from 1500 to 500 ms updates the running timer and sends a pulse now,
        /// while going from 1500 to 3000 ms only updates the interval.
        /// </summary>
        public int HeartbeatIntervalMS
        {
            get { return _heartbeatIntervalMS; }
            set
            {
                if (_heartbeatIntervalMS != value)
                {
                    int oldVal = _heartbeatIntervalMS;
                    _heartbeatIntervalMS = value;

                    if (_pulseTimer != null)
                    {
                        _pulseTimer.Interval = _heartbeatIntervalMS;

                        // If this is a faster pulse than before, send a pulse right now.
                        // (If they slow down the pulse, let the old pulse speed end first)
                        if (_heartbeatIntervalMS < oldVal)
                            SendPulse();
                    }
                }
            }
        }

        /// <summary>
        /// Decides liveness once per interval. timeSincePulse is the delay between the last pulse
        /// and a later arrival, or int.MaxValue if nothing came after it; timeSinceMsgReceived is
        /// how long ago anything arrived. Example at 1500 ms: pulse at 10000, reply at 10040 gives
        /// 40 ≤ 1600, healthy; no reply, last data at 7000, checked at 11600 gives min(MaxValue,
        /// 4600) &gt; 1600, a skip.
        /// </summary>
        void pulseTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // have to stop the timer and only restart it below - Can't use 
            // AutoReset property since we want to handle the various states 
            // when messages aren't getting sent/received.
            _pulseTimer.Stop();

            // Do nothing if we managed to get disabled while waiting for the timer callback
            if (!_heartbeatEnabled || _heartbeatPaused)
            {
                return;
            }

            // Copied to locals so both comparisons use one pair of values even if data arrives
            // while this runs.
            int lastPulseTime = this._lastPulseTime;
            int lastMsgReceivedTime = this._lastMsgReceivedTime;

            int timeSincePulse = (lastMsgReceivedTime > lastPulseTime) ? (lastMsgReceivedTime - lastPulseTime) : int.MaxValue;
            int timeSinceMsgReceived = Environment.TickCount - lastMsgReceivedTime;

            // Check if we've received anything within the heartbeat interval (+100ms for small rounding errors)
            if (Math.Min(timeSincePulse, timeSinceMsgReceived) <= (HeartbeatIntervalMS + 100))
            {
                if ((_skippedHeartbeatCount != 0) && (RegainedHeartbeat != null))
                {
                    RegainedHeartbeat(this, EventArgs.Empty);
                }

                _skippedHeartbeatCount = 0;
                _pulseTimer.Start();
                SendPulse();
            }
            else
            {
                // With MaxSkippedHeartbeats at 2, the first miss only logs and pulses again; a
                // second consecutive miss reaches LostHeartbeat.
                _skippedHeartbeatCount++;
                if (_skippedHeartbeatCount < MaxSkippedHeartbeats)
                {
                    Logger.Debug("{0} - Skipped {1} heartbeat{2}", ConnectionString, _skippedHeartbeatCount, (_skippedHeartbeatCount > 1) ? "s" : "");
                    _pulseTimer.Start();
                    SendPulse();

                    return;
                }

                // Cancel starts false, so with no subscriber, or one that leaves it unset, the
                // connection is dropped.
                var cancelArgs = new CancelEventArgs(false);

                // Notify that the heartbeat wasn't received
                if (LostHeartbeat != null)
                {
                    LostHeartbeat(this, cancelArgs);
                }

                // Check if the client requested we not cancel the connection
                if (cancelArgs.Cancel)
                {
                    Logger.Debug("{0} - Lost heartbeat, but event was canceled. Restarting heartbeat...", ConnectionString);
                    _skippedHeartbeatCount = 0;
                    _pulseTimer.Start();
                    SendPulse();
                }
                else
                {
                    Logger.Debug("{0} - Lost heartbeat", ConnectionString);
                    // Marks the underlying byte stream's property bag with the cause before the
                    // adapter is disposed.
                    _innerByteStream.Properties["LostHeartbeat"] = true;
                    Dispose();
                }
            }
        }

        /// <summary>
        /// The pulse time is stamped before sending, so a reply arriving during Send is already
        /// later than it; the pulse goes through Send and is filtered from logging there.
        /// </summary>
        private void SendPulse()
        {
            // Pulse message
            _lastPulseTime = Environment.TickCount;
            Send(new SCFBinaryMessage(null, PulseBytes));
        }
        #endregion

        #region IComponentInfo stuff

        public event EventHandler ConnectionTypeChanged;

        public EVTARA.FIT.Devices.HardwareID HardwareID
        {
            get { return _hardwareID; }
        }

        #endregion
    }
}
