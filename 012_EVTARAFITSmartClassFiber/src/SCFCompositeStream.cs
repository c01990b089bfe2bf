/*
 * Groups one device's transport streams under the names "USB", "TCP" and "BT" in a StreamRouter
 * and presents them as a single ISCFBinaryMsgStream. When a stream is added or removed, that
 * stream's exception and heartbeat events are hooked or unhooked; hooked events are re-raised here
 * with the child stream as sender. ConnectionTypeChanged is raised when the router's combined
 * connection type changes as a result. Device identity (type, model, serial number and firmware)
 * is set through the internal setters, while HardwareID is read from a child stream.
 */
using System;
using System.Linq;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Adapters;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;

using VoidTaskCompSrc = System.Threading.Tasks.TaskCompletionSource<object>;

namespace EVTARA.FIT.SmartClassFiber
{
    public class SCFCompositeStream : StreamRouter<SCFBinaryMessage>, ISCFBinaryMsgStream
    {
        public event EventHandler<ExceptionEventArgs> InputProcException;
        public event EventHandler<ExceptionEventArgs> OutputProcException;

        /// <summary>
        /// The connection type is sampled before base.AddStream so that a change can be detected
        /// afterwards. A stream that does not implement ISCFBinaryMsgStream is still added, but its
        /// events are not forwarded.
        /// </summary>
        public override void AddStream(string name, IMessageStream<SCFBinaryMessage> stream)
        {
            var prevConnType = base.ConnectionType;
            base.AddStream(name, stream);

            var msgStream = stream as ISCFBinaryMsgStream;
            if (msgStream != null)
            {
                msgStream.OutputProcException += stream_OutputProcException;
                msgStream.InputProcException += stream_InputProcException;
                msgStream.LostHeartbeat += stream_LostHeartbeat;
                msgStream.RegainedHeartbeat += stream_RegainedHeartbeat;
            }

            // The comparison uses the flags from base, not the USB-augmented value returned by the
            // override below.
            if (prevConnType != base.ConnectionType && ConnectionTypeChanged != null)
            {
                ConnectionTypeChanged(this, EventArgs.Empty);
            }
        }

        public override bool RemoveStream(string name)
        {
            var prevConnType = base.ConnectionType;
            // Unhooks the events before base.RemoveStream, while the stream can still be found in
            // StreamMap by its name.
            if (StreamMap.ContainsKey(name))
            {
                var msgStream = StreamMap[name] as ISCFBinaryMsgStream;
                if (msgStream != null)
                {
                    msgStream.OutputProcException -= stream_OutputProcException;
                    msgStream.InputProcException -= stream_InputProcException;
                    msgStream.LostHeartbeat -= stream_LostHeartbeat;
                    msgStream.RegainedHeartbeat -= stream_RegainedHeartbeat;
                }
            }
            var removed = base.RemoveStream(name);
            if (prevConnType != base.ConnectionType && ConnectionTypeChanged != null)
            {
                ConnectionTypeChanged(this, EventArgs.Empty);
            }

            return removed;
        }

        /// <summary>
        /// These four handlers pass the child's sender through unchanged, so subscribers can see
        /// which transport raised the event.
        /// </summary>
        private void stream_InputProcException(object sender, ExceptionEventArgs e)
        {
            if (InputProcException != null)
            {
                InputProcException(sender, e);
            }
        }

        private void stream_OutputProcException(object sender, ExceptionEventArgs e)
        {
            if (OutputProcException != null)
            {
                OutputProcException(sender, e);
            }
        }

        private void stream_LostHeartbeat(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (LostHeartbeat != null)
            {
                LostHeartbeat(sender, e);
            }
        }

        private void stream_RegainedHeartbeat(object sender, EventArgs e)
        {
            if (RegainedHeartbeat != null)
            {
                RegainedHeartbeat(sender, e);
            }
        }

        public void ShowDiagWindow(bool show)
        {
            foreach (var msgStream in StreamMap.Values.OfType<ISCFBinaryMsgStream>())
            {
                msgStream.ShowDiagWindow(show);
            }
        }

        /// <summary>
        /// The connection string is just the serial number, so it stays the same whichever
        /// transports are attached.
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                return SerialNumber;
            }
        }

        public override ConnectionType ConnectionType
        {
            get
            {
                var connType = base.ConnectionType;
                // A Serial flag from the base router is also reported as USB; for example, Serial
                // alone becomes Serial | USB.
                if (connType.HasFlag(ConnectionType.Serial))
                {
                    connType |= EVTARA.FIT.Communication.ConnectionType.USB;
                }
                return connType;
            }
        }


        public event System.ComponentModel.CancelEventHandler LostHeartbeat;

        public event EventHandler RegainedHeartbeat;

        public event EventHandler ConnectionTypeChanged;

        /// <summary>
        /// These accessors return null when the registered stream is not an ISCFBinaryMsgStream.
        /// The names match the ones SCFCompositeStreamDiscovery registers.
        /// </summary>
        public ISCFBinaryMsgStream USBStream
        {
            get { return StreamMap.Get("USB") as ISCFBinaryMsgStream; }
        }

        public ISCFBinaryMsgStream TCPStream
        {
            get { return StreamMap.Get("TCP") as ISCFBinaryMsgStream; }
        }

        public ISCFBinaryMsgStream BTStream
        {
            get { return StreamMap.Get("BT") as ISCFBinaryMsgStream; }
        }

        public SCFDeviceType DeviceType { get; internal set; }

        public string Model { get; internal set; }

        public string SerialNumber { get; internal set; }

        public Version FirmwareVersion { get; internal set; }

        /// <summary>
        /// Explicit IDeviceInfo member; reading it always throws NotSupportedException.
        /// </summary>
        DateTime? Devices.IDeviceInfo.CalibrationDate
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Takes the HardwareID of the first child that implements ISCFBinaryMsgStream, in
        /// StreamMap's enumeration order. If there is none, it returns a default-constructed
        /// HardwareID.
        /// </summary>
        public Devices.HardwareID HardwareID
        {
            get
            {
                var hid = new Devices.HardwareID();
                var anyStream = StreamMap.Values.OfType<ISCFBinaryMsgStream>().FirstOrDefault();
                if (anyStream != null)
                {
                    hid = anyStream.HardwareID;
                }

                return hid;
            }
        }
    }
}
