using EVTARA.FIT.Communication;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;
using System;
using System.IO;
using System.Threading;
using System.Text;
using System.Linq;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Generic binary driver for SCF devices
    /// </summary>
    public class SCFGenericDevice2 : IDisposable, IDetachable
    {
        private static ILogger Logger = LoggingService.GetLogger(typeof(SCFGenericDevice2));

        private SCFBinaryMsgStream _binaryMsgStream;
        private SCFStringMsgStream _stringMsgStream;
        private SCFStringMsgSynchronizer _stringMsgSynchronizer;

        /// <summary>
        /// Signalled by an RSP reply or a positive ULK reply, and waited on by Unlock.
        /// </summary>
        private ManualResetEvent _chgResponseWait = new ManualResetEvent(false);

        //used only for sychronizing upload messages and hence only asynch
        private ManualResetEvent _uploadWaitHandle = new ManualResetEvent(false);

        /// <summary>
        /// Written by UPL replies on the receiving side and read by Upload after each wait.
        /// </summary>
        private int _lastUploadStatus;
        private int _lastUploadSize;
        private int _lastUploadChecksum;

        /// <summary>
        /// Initializes a new instance of the SCFGenericDevice2 class.
        /// </summary>
        /// <param name="msgStream">Binary message stream that this driver should use.</param>
        public SCFGenericDevice2(SCFBinaryMsgStream msgStream)
        {
            _binaryMsgStream = msgStream;
            _binaryMsgStream.MessageReceived += msgStream_DeviceMessageReceived;
            
            // The string stream is layered on the same binary stream, which this device also
            // listens to directly for binary headers.
            _stringMsgStream = new SCFStringMsgStream(_binaryMsgStream);
            _stringMsgStream.MessageReceived += OnStringMsgReceived;
            _stringMsgSynchronizer = new SCFStringMsgSynchronizer(_stringMsgStream);
        }

        /// <summary>
        /// Notification event
        /// </summary>
		public event EventHandler<NotificationEventArgs> Notification;

        /// <summary>
        /// Text message event
        /// </summary>
		public event EventHandler<NotificationEventArgs> TextMessage;

        /// <summary>
        /// New Video Frame event
        /// </summary>
        public event EventHandler<VideoImageEventArgs> NewVideoFrame;

        /// <summary>
        /// New LCD Frame event
        /// </summary>
        public event EventHandler<VideoImageEventArgs> NewLCDFrame;

        /// <summary>
        /// New Still Image event
        /// </summary>
        public event EventHandler<VideoImageEventArgs> NewStillImage;

        /// <summary>
        /// New Feature Map event
        /// </summary>
        public event EventHandler<VideoImageEventArgs> NewFeatureMap;

        /// <summary>
        /// New Inspection XML event
        /// </summary>
        public event EventHandler45<string> NewInspectionXml;

        /// <summary>
        /// File transfer event for XML criteria downloads
        /// </summary>
        public event EventHandler45<SmartFiberFile> FileMessage;

        /// <summary>
        /// Returns the connection string for this device if any (e.g. IP address)
        /// </summary>
        public string ConnectionString
        {
            get { return _binaryMsgStream.ConnectionString; }
        }

        /// <summary>
        /// Get's the model of the connected device
        /// </summary>
        public string Model { get; private set; }

        /// <summary>
        /// Get's the serial number of the connected device
        /// </summary>
        public string SerialNumber { get; private set; }

        /// <summary>
        /// Returns the firmware versions for this device
        /// </summary>
        public string FirmwareVersion { get; private set; }

        /// <summary>
        /// True if the device's advanced functionality is unlocked
        /// </summary>
        public bool IsUnlocked { get; private set; }

        /// <summary>
        /// Unlock the device by sending a challenge and obtaining a reply from the device.
        /// </summary>
        /// <param name="timeout">number of millis to wait before timing out</param>
        /// <returns>return true if the device is now unlocked</returns>
        public bool Unlock(int timeout)
        {
            if (!IsUnlocked)
            {
                if (SerialNumber == null)
                {
                    // The SNO reply is stored by OnStringMsgReceived. The returned response is not
                    // checked, so the challenge response may be computed with no serial if it does
                    // not arrive within 1000 ms.
                    SendAndReceive("SNO", 1000);
                }
                // Reset before sending so a signal left from an earlier RSP or ULK reply cannot
                // end the wait at once.
                _chgResponseWait.Reset();
                Send("ULK");

                // A timeout of zero or less, including -1, does not wait. The result then reflects
                // only replies that have already arrived, and a timed-out wait is reported only
                // through IsUnlocked.
                if (timeout > 0)
                {
                    _chgResponseWait.WaitOne(timeout);
                }
            }

            return IsUnlocked;
        }

        /// <summary>
        /// Send a ascii message to the device without waiting for a response
        /// </summary>
        /// <param name="msg"></param>
        public void Send(string msg)
        {
            _stringMsgStream.Send(msg);
        }

        /// <summary>
        /// Send binary data to the device
        /// </summary>
        /// <param name="data"></param>
        public void Send(byte[] data)
        {
            _binaryMsgStream.Send(new SCFBinaryMessage("UploadPayload", data));
        }

        /// <summary>
        /// Send an SCF command over the communication channel and receive the response
        /// </summary>
        /// <param name="cmd">Command to send to the device</param>
        /// <param name="timeout">Time to wait for a response</param>
        /// <returns>The response from the device</returns>
        public SCFCmdResponse SendAndReceive(string cmd, int timeout = -1)
        {
            // The cast selects the string-argument overload when passing a null argument.
            return _stringMsgSynchronizer.SendAndReceive(cmd, (string)null, timeout);
        }

        /// <summary>
        /// Send an SCF command over the communication channel and receive the response
        /// </summary>
        /// <param name="cmd">Command to send to the device</param>
        /// <param name="arg">Arguments to the command</param>
        /// <param name="timeout">Time to wait for a response</param>
        /// <returns>The response from the device</returns>
        public SCFCmdResponse SendAndReceive(string cmd, string arg, int timeout = -1)
        {
            return _stringMsgSynchronizer.SendAndReceive(cmd, arg, timeout);
        }

        /// <summary>
        /// Wait for a response to the given SCF command without sending anything
        /// </summary>
        /// <param name="cmd">Command whose response is expected</param>
        /// <param name="timeout">Time to wait for a response</param>
        /// <returns>The response from the device</returns>
        public SCFCmdResponse Receive(string cmd, int timeout = -1)
        {
            return _stringMsgSynchronizer.Receive(cmd, timeout);
        }

        /// <summary>
        /// Set mode of message queueing
        /// </summary>
        public bool QueueSentMessages
        {
            get { return _binaryMsgStream.QueueSentMessages; }
            set { _binaryMsgStream.QueueSentMessages = value; }
        }

        void msgStream_DeviceMessageReceived(object sender, SCFBinaryMessage e)
        {
            if (e == null || e.Payload == null)
            {
                return;
            }

            //route messages to the correct events based on header
            byte header = 0;
            // A non-byte header stays 0, which matches no case, so the message is ignored.
            if (e.Header is byte)
            {
                header = (byte)e.Header;
            }

            string str = null;
            switch (header)
            {
                case 0x4E: //'N'

                    //notification
                    str = Encoding.UTF8.GetString(e.Payload);
                    if (Notification != null)
                    {
                        Notification(this, new NotificationEventArgs(str));
                    }
                    break;

                case 0x54: //'T'

                    //message
                    str = Encoding.UTF8.GetString(e.Payload);
                    if (TextMessage != null)
                    {
                        TextMessage(this, new NotificationEventArgs(str));
                    }
                    break;

                case 0x58: //'X'

                    //New LCD Frame
                    if (NewLCDFrame != null)
                    {
                        // Frames are decoded only when someone subscribes, so unsubscribed frame
                        // types cost nothing.
                        var lcdEventArgs = new VideoImageEventArgs(SCFMessageProcessor.CreateLCDFrame(e.Payload));
                        NewLCDFrame(this, lcdEventArgs);
                    }
                    break;

                case 0x56: //'V'

                    //New Video Frame
                    if (NewVideoFrame != null)
                    {
                        var videoEventArgs = new VideoImageEventArgs(SCFMessageProcessor.CreateVideoFrame(e.Payload));
                        NewVideoFrame(this, videoEventArgs);
                    }
                    break;
                case 0x53: //'S'

                    //New Still Image Frame
                    if (NewStillImage != null)
                    {
                        // Still images and feature maps also carry a separate copy of the raw
                        // payload, made by LINQ ToArray.
                        var stillEventArgs = new VideoImageEventArgs(SCFMessageProcessor.CreateVideoFrame(e.Payload), e.Payload.ToArray());
                        NewStillImage(this, stillEventArgs);
                    }
                    break;
                case 0x46: //'F'

                    //New Feature Map
                    if (NewFeatureMap != null)
                    {
                        var featureMapEventArgs = new VideoImageEventArgs(SCFMessageProcessor.CreateFeatureMap(e.Payload), e.Payload.ToArray());
                        NewFeatureMap(this, featureMapEventArgs);
                    }
                    break;

                case 0x49: //'I'

                    //New Inspection criteria stored as XML
                    if (NewInspectionXml != null)
                    {
                        NewInspectionXml(this, Encoding.UTF8.GetString(e.Payload));
                    }
                    break;

                case 0x4C: //'L'

                    //file download message
                    if (FileMessage != null)
                    {
                        //receive the message
                        byte[] msg = e.Payload;
                        // The 14-byte header is the type byte followed by a 13-byte padded name,
                        // and file data starts at index 14. Example: a 20-byte payload yields 6
                        // data bytes; anything shorter than 14 is dropped without raising
                        // FileMessage.
                        int headerLength = 2 + 1 + 8 + 3;
                        int fileNameLength = 13;
                        if (msg.Length < headerLength)
                        {
                            break;
                        }
                        var file = new SmartFiberFile();
                        file.Status = SmartFiberFileStatus.Success;
                        file.Type = msg[0];

                        //extract file name string and remove the padding
                        string fileName = Encoding.UTF8.GetString(msg, 1, fileNameLength);
                        // The name field is NUL-padded; only the text before the first NUL is
                        // kept.
                        int nameEnd = fileName.IndexOf('\0');
                        file.Name = nameEnd >= 0 ? fileName.Substring(0, nameEnd) : fileName;

                        //extract ling data
                        file.Data = new byte[msg.Length - headerLength];
                        var dataIndex = 0;
                        var msgIndex = dataIndex + headerLength;
                        while (dataIndex < file.Data.Length)
                        {
                            file.Data[dataIndex] = msg[msgIndex];
                            dataIndex++;
                            msgIndex++;
                        }

                        //raise event
                        FileMessage(this, file);
                    }

                    break;
            }
        }

        void OnStringMsgReceived(object sender, SCFStringMessage msg)
        {
            if (msg.CmdError)
            {
                return;
            }

            if (msg.Payload == null)
            {
                return;
            }
            string header = msg.Header;
           
            string payload = msg.Payload;
            // Splitting drops empty entries, so repeated spaces do not create empty arguments.
            string[] args = payload.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            switch (header)
            {
                case "SNO":
                    // The first non-empty value is kept, and later replies for the same header are
                    // ignored.
                    if (string.IsNullOrEmpty(SerialNumber) && !string.IsNullOrEmpty(payload))
                    {
                        SerialNumber = payload;
                    }
                    break;
                case "MOD":
                    if (string.IsNullOrEmpty(Model) && !string.IsNullOrEmpty(payload))
                    {
                        Model = payload;
                    }
                    break;
                case "VER":
                    if (string.IsNullOrEmpty(FirmwareVersion) && !string.IsNullOrEmpty(payload))
                    {
                        FirmwareVersion = payload;
                    }
                    break;
                case "CHG":
                    OnUnlockChallengeReceived(payload);
                    break;

                case "ULK":
                    // Only a positive ULK reply releases the waiter; any other ULK payload leaves
                    // Unlock waiting until its timeout.
                    IsUnlocked = (payload == "UNLOCKED");
                    if (IsUnlocked)
                    {
                        _chgResponseWait.Set();
                    }
                    break;

                case "RSP":
                    // RSP always releases the waiter, whether or not unlocking succeeded.
                    IsUnlocked = (payload == "1");
                    _chgResponseWait.Set();
                    break;

                case "UPL":
                    // Replies have the form "status : size checksum" or "status : size bytes". The
                    // first token must be an integer or int.Parse throws on the receiving thread.
                    _lastUploadStatus = int.Parse(args[0]);
                    if (args.Length >= 4 && args[1] == ":")
                    {
                        // Size and checksum accumulate over every chunk reply, since Upload clears
                        // them only once before its loop.
                        _lastUploadSize += int.Parse(args[2]);

                        //check for non checksummed files patch
                        if (args[3] == "bytes")
                        {
                            // A reply ending in "bytes" carries no checksum; -1 tells Upload to
                            // skip the checksum comparison.
                            _lastUploadChecksum = -1; //dummy value
                        }
                        else
                        {

                            // NumberStyles.HexNumber rejects a "0x" prefix, so it is stripped
                            // first.
                            string checksumStr = args[3].StartsWith("0x") ? args[3].Substring(2) : args[3];

                            _lastUploadChecksum += int.Parse(checksumStr, System.Globalization.NumberStyles.HexNumber);
                        }
                    }
                    // Every UPL reply signals, whether it approves a chunk header or acknowledges
                    // its data.
                    _uploadWaitHandle.Set();
                    break;
            }
        }

        private void OnUnlockChallengeReceived(string challenge)
        {
            uint response = ComputeChallengeResponse(challenge, SerialNumber);
            Send("RSP " + response);
        }

        /// <summary>
        /// Compute response to unlock challenge
        /// </summary>
        private static uint ComputeChallengeResponse(string challengeStr, string snoStr)
        {
            int chg = MiscUtils.TryParseHexInt(challengeStr, 0);
            int sno = MiscUtils.TryParseHexInt(snoStr, 0);

            // A challenge that parses to 0 gets response 0 and skips the key derivation.
            if (chg == 0)
            {
                return 0;
            }

            return ComputeChallengeResponse(chg, sno);
        }

        /// <summary>
        /// Compute response to unlock challenge
        /// </summary>
        internal static uint ComputeChallengeResponse(int challenge, int sno)
        {
            const int d = 0x5553444A;
            int key = d;

            // The key depends on the serial number, so the serial must be known before a CHG
            // arrives or the response will not match.
            key ^= sno;

            int cmod16 = challenge & 0xFF;
            int emod16 = key & 0xFFFF;

            // Rotates the low 16 bits of the key right by (low byte of challenge % 16); despite
            // its name, cmod16 is the whole low byte. For a shift of 0 the left part moves
            // entirely past bit 15 and is masked off, so x equals emod16. Example: emod16=0x0001
            // with shift 1 gives 0x8000.
            int x = ((emod16 >> (cmod16 % 16)) | (emod16 << 16 - (cmod16 % 16))) & 0xFFFF;

            int shift14 = (challenge >> 24) & 0xFF;
            int Dmod16 = (key >> 16) & 0xFFFF;

            // Rotates the high 16 bits of the key left by (top byte of challenge % 16) and joins
            // them with x as the low half. Example: Dmod16=0x8000 with shift 1 gives 0x0001 in the
            // high half.
            key = ((((Dmod16 << (shift14 % 16)) | (Dmod16 >> 16 - (shift14 % 16))) & 0xFFFF) << 16) | x;

            // The cast keeps the bit pattern, so a negative int becomes a value above
            // int.MaxValue; the response is then sent as that unsigned decimal.
            uint resp = (uint)(challenge ^ key);

            return resp;
        }

        /// <summary>
        /// Release any resources
        /// </summary>
        public void Dispose()
        {
            _binaryMsgStream.Dispose();
            _stringMsgStream.Dispose();
        }

        /// <summary>
        /// Upload data to SCF device.
        /// </summary>
        /// <param name="data">Data to upload.</param>
        /// <returns>the number of bytes successfully uploaded.</returns>
        public int Upload(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // An empty buffer sends no UPL command at all.
            if (data.Length == 0)
            {
                return 0;
            }

            int bufferSize = data.Length;

            // Plain sum of byte values, compared against the checksums summed from the device
            // replies. Example: {0x10, 0xFF} gives 271. In the default unchecked context the int
            // sum wraps, which a buffer of all-0xFF bytes does past about 8.4 million bytes.
            int expectedChecksum = 0;
            for (int i = 0; i < bufferSize; i++)
            {
                expectedChecksum += data[i];
            }

            Logger.Debug("Upload: size={0} checksum={1}", bufferSize, expectedChecksum);

            //set timeout
            int ratedTimeMS = 0;
            int expectedTimeMS = 0;

            // Allows 0.0012 ms per byte of the whole buffer, not per chunk. Example: 10 MiB gives
            // 12582 ms, so each data wait is 6 * 12582 = 75492 ms; below about 139 KB the 1000 ms
            // floor applies.
            ratedTimeMS = (int)(0.0012 * bufferSize);
            expectedTimeMS = (int)(1.0 * ratedTimeMS);

            Logger.Debug("Upload: expectedTimeMS={0} (std={1})", expectedTimeMS, ratedTimeMS);

            _uploadWaitHandle.Reset();

            //inital response
            _lastUploadStatus = 0;
            _lastUploadSize = 0;
            _lastUploadChecksum = 0;

            //send upload command
            int bytesSent = 0;
            int chunkTxSize = 0;
            while (bufferSize > 0)
            {
                // max tx chunkTxSize size is multiple of 64kb
                if (bufferSize > 1024 * 1024)
                {
                    // Chunks are at most 1 MiB and the last takes the remainder. Example: 2.5 MiB
                    // is sent as 1 MiB, 1 MiB and 0.5 MiB.
                    chunkTxSize = 1024 * 1024;
                }
                else
                {
                    chunkTxSize = bufferSize;
                }

                bufferSize -= chunkTxSize;
                byte[] chunkTxData = new byte[chunkTxSize];

                int chunkTxIndex = bytesSent;
                for (int i = 0; i < chunkTxSize; i++)
                {
                    chunkTxData[i] = data[chunkTxIndex];
                    chunkTxIndex++;
                }

                //upload the command size and offset
                Send("UPL " + (chunkTxSize + " " + bytesSent));
                bytesSent += chunkTxSize;

                //wait for approve or reject reply
                bool wait = _uploadWaitHandle.WaitOne(500);
                // Reset after each wait so that one reply cannot satisfy the next wait.
                _uploadWaitHandle.Reset();

                // The upload stops only when a reply actually arrived with a failure status. If
                // the 500 ms wait times out, the chunk data is still sent.
                if (_lastUploadStatus != (int)SmartFiberFileStatus.Success)
                {
                    if (wait)
                    {
                        break;
                    }
                }

                _lastUploadStatus = 0;

                //send the data payload
                Send(chunkTxData);

                // wait for transmit response and schedule time to expire
                wait = _uploadWaitHandle.WaitOne(Math.Max(1000, 6 * expectedTimeMS));

                _uploadWaitHandle.Reset();
            }

            Logger.Debug("Upload: UPL ack wait expired");

            Logger.Debug("Upload: _lastUploadChecksum={0} _lastUploadStatus={1}", _lastUploadChecksum, _lastUploadStatus);
            // A checksum-less reply with success status returns the summed size without comparing
            // checksums.
            if ((_lastUploadChecksum == -1) && (_lastUploadStatus == (int)SmartFiberFileStatus.Success))
            {
                return _lastUploadSize;
            }
            else
            {
                // Returns -1 on a checksum mismatch, the summed size on success, and otherwise the
                // raw status value.
                if (expectedChecksum != _lastUploadChecksum)
                {
                    return -1;
                }

                if (_lastUploadStatus == (int)SmartFiberFileStatus.Success)
                {
                    return _lastUploadSize;
                }
                else
                {
                    return _lastUploadStatus;
                }
            }
        }

        public void Detach(bool recursive = true)
        {
            // Unsubscribing first stops further events from reaching this instance while the
            // streams are being detached.
            if (_binaryMsgStream != null)
                _binaryMsgStream.MessageReceived -= msgStream_DeviceMessageReceived;
            if (_stringMsgStream != null)
                _stringMsgStream.MessageReceived -= OnStringMsgReceived;
            // The binary stream is detached only when the detach is recursive, while the string
            // stream and synchronizer receive the flag itself.
            if (_binaryMsgStream != null && recursive)
                _binaryMsgStream.Detach(true);
            if (_stringMsgStream != null)
                _stringMsgStream.Detach(recursive);
            if (_stringMsgSynchronizer != null)
                _stringMsgSynchronizer.Detach(recursive);

            // Once these are cleared, members that use the streams cannot be called again.
            _binaryMsgStream = null;
            _stringMsgStream = null;
            _stringMsgSynchronizer = null;
        }

        private EventHandler<ExceptionEventArgs> _threadProcExceptionEvent;
        public event EventHandler<ExceptionEventArgs> ThreadProceException
        {
            add { _threadProcExceptionEvent += value; UpdateExceptionEventHandler(); }
            remove { _threadProcExceptionEvent -= value; UpdateExceptionEventHandler(); }
        }

        private bool _handlingThreadProcExceptions;
        /// <summary>
        /// Subscribes to the stream's exception events only while at least one outside handler
        /// exists; the flag prevents subscribing twice.
        /// </summary>
        private void UpdateExceptionEventHandler()
        {
            if (_threadProcExceptionEvent != null && !_handlingThreadProcExceptions)
            {
                _binaryMsgStream.OutputProcException += binaryMsgStream_OutputProcException;
                _binaryMsgStream.InputProcException += binaryMsgStream_InputProcException;
                _handlingThreadProcExceptions = true;
            }
            else if (_threadProcExceptionEvent == null && _handlingThreadProcExceptions)
            {
                _binaryMsgStream.OutputProcException -= binaryMsgStream_OutputProcException;
                _binaryMsgStream.InputProcException -= binaryMsgStream_InputProcException;
                _handlingThreadProcExceptions = false;
            }
        }

        private void binaryMsgStream_InputProcException(object sender, ExceptionEventArgs e)
        {
            // Re-raised with this device as the sender.
            if (_threadProcExceptionEvent != null)
                _threadProcExceptionEvent.Invoke(this, e);
        }

        private void binaryMsgStream_OutputProcException(object sender, ExceptionEventArgs e)
        {
            if (_threadProcExceptionEvent != null)
                _threadProcExceptionEvent.Invoke(this, e);
        }
    }
}
