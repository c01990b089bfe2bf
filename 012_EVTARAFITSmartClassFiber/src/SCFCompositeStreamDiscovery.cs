/*
 * Builds one SCFCompositeStream per device serial number from per-transport streams reported by
 * lower discovery objects, and publishes those composites as this discovery's items. Arrival and
 * removal events, and the items already available at construction, are sent to per-transport
 * handlers for USB, TCP and BT. These handlers add or remove the named stream on the matching
 * composite, drop a composite when its last stream goes, and keep input and output on USB whenever
 * a USB stream is present. Streams that report IsNotResponding are disposed and may raise
 * UnresponsiveDeviceArrived. One constructor takes a single typed stream discovery with an
 * optional hardware filter; the other wraps raw byte-stream discoveries, one per transport.
 */
using System;
using System.Linq;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using System.Collections.Generic;

namespace EVTARA.FIT.SmartClassFiber
{
    public class SCFCompositeStreamDiscovery : DiscoveryBase<ISCFBinaryMsgStream, string>
    {
        /// <summary>
        /// The three per-transport discoveries are set only by the second constructor, and
        /// _streamDisco only by the first. _btDisco stays null when no Bluetooth discovery is
        /// passed in.
        /// </summary>
        private SCFBinaryMsgStreamDiscovery _comPortDisco;
        private SCFBinaryMsgStreamDiscovery _tcpDisco;
        private SCFBinaryMsgStreamDiscovery _btDisco;
        private IDiscovery<SCFBinaryMsgStream> _streamDisco;
        private ISet<Devices.HardwareID> _hardwareIDs;
        /// <summary>
        /// When this is set, streams from the first constructor's discovery whose HardwareID
        /// differs are ignored on both arrival and removal.
        /// </summary>
        private Devices.HardwareID? _hardwareIDFilter;

        public event EventHandler UnresponsiveDeviceArrived;

        /// <summary>
        /// The base key selector makes the serial number the item key, and the handlers use that
        /// key to look up composites in Items.
        /// </summary>
        public SCFCompositeStreamDiscovery(IDiscovery<SCFBinaryMsgStream> msgStreamDisco, Devices.HardwareID? hardwareID = null, EventHandler unresponsiveDeviceHandler = null)
            : base(stream => stream.SerialNumber)
        {
            if (msgStreamDisco == null)
                throw new ArgumentNullException("msgStreamDisco");

            _streamDisco = msgStreamDisco;
            _hardwareIDFilter = hardwareID;

            if (unresponsiveDeviceHandler != null)
            {
                UnresponsiveDeviceArrived += unresponsiveDeviceHandler;
            }

            // we need to hook up our event handlers to the discovery objects
            // before we look at the list of available items - otherwise there's
            // an opportunity for a device to show up handled by the event handler
            // *after* we looped through the available list at this point in the
            // constructor.
            foreach (var msgStream in _streamDisco.GetAvailableItems())
            {
                // Items already present go through the same path as later arrivals, including the
                // hardware filter.
                OnStreamAdded(msgStream);
            }

            _streamDisco.ItemArrived += streamDisco_ItemArrived;
            _streamDisco.ItemRemoved += streamDisco_ItemRemoved;
        }

        public SCFCompositeStreamDiscovery(IDiscovery<IMessageStream<Byte[]>> comPortDisco, // note - this is by reference, non-disposable
                                           IDiscovery<IMessageStream<Byte[]>> tcpDisco, // note - this is by reference, non-disposable
                                           IDiscovery<IMessageStream<Byte[]>> btDisco, // note - this is by reference, non-disposable
                                           EventHandler unresponsiveDeviceHandler = null)
            : base(stream => stream.SerialNumber)
        {
            // Only the COM port and TCP discoveries are required; btDisco is optional and is
            // checked further down.
            if (comPortDisco == null)
                throw new ArgumentNullException("comPortDisco");
            if (tcpDisco == null)
                throw new ArgumentNullException("tcpDisco");

            if (unresponsiveDeviceHandler != null)
            {
                UnresponsiveDeviceArrived += unresponsiveDeviceHandler;
            }

            // Each raw byte-stream discovery is wrapped so that its items arrive as
            // SCFBinaryMsgStream objects.
            _comPortDisco = new SCFBinaryMsgStreamDiscovery(comPortDisco, null, true);
            _tcpDisco = new SCFBinaryMsgStreamDiscovery(tcpDisco, null, true);

            // we need to hook up our event handlers to the discovery objects
            // before we look at the list of available items - otherwise there's
            // an opportunity for a device to show up handled by the event handler
            // *after* we looped through the available list at this point in the
            // constructor.
            foreach (var comPortStream in _comPortDisco.GetAvailableItems())
            {
                OnComPortStreamAdded(comPortStream);
            }

            foreach (var tcpStream in _tcpDisco.GetAvailableItems())
            {
                OnTCPStreamAdded(tcpStream);
            }

            _comPortDisco.ItemArrived += comPortDisco_ItemArrived;
            _comPortDisco.ItemRemoved += comPortDisco_ItemRemoved;

            _tcpDisco.ItemArrived += tcpDisco_ItemArrived;
            _tcpDisco.ItemRemoved += tcpDisco_ItemRemoved;

            // Without a Bluetooth discovery, _btDisco stays null and no BT handlers are hooked.
            if (btDisco != null)
            {
                _btDisco = new SCFBinaryMsgStreamDiscovery(btDisco, null, true);

                // same deal as with the other discovery objects above - we need to hook up
                // handlers before we look at available items
                foreach (var btStream in _btDisco.GetAvailableItems())
                {
                    OnBTStreamAdded(btStream);
                }

                _btDisco.ItemArrived += btDisco_ItemArrived;
                _btDisco.ItemRemoved += btDisco_ItemRemoved;
            }
        }

        /// <summary>
        /// The six handlers below only forward each lower discovery's events to the matching add
        /// and remove methods.
        /// </summary>
        void comPortDisco_ItemArrived(object sender, SCFBinaryMsgStream e)
        {
            OnComPortStreamAdded(e);
        }

        void comPortDisco_ItemRemoved(object sender, SCFBinaryMsgStream e)
        {
            OnComPortStreamRemoved(e);
        }

        void tcpDisco_ItemArrived(object sender, SCFBinaryMsgStream e)
        {
            OnTCPStreamAdded(e);
        }

        void tcpDisco_ItemRemoved(object sender, SCFBinaryMsgStream e)
        {
            OnTCPStreamRemoved(e);
        }

        void btDisco_ItemArrived(object sender, SCFBinaryMsgStream e)
        {
            OnBTStreamAdded(e);
        }

        void btDisco_ItemRemoved(object sender, SCFBinaryMsgStream e)
        {
            OnBTStreamRemoved(e);
        }

        void streamDisco_ItemArrived(object sender, SCFBinaryMsgStream e)
        {
            OnStreamAdded(e);
        }

        void streamDisco_ItemRemoved(object sender, SCFBinaryMsgStream e)
        {
            OnStreamRemoved(e);
        }

        /// <summary>
        /// Routes by exact ConnectionType. A stream whose type is none of USB, TCP or BT, including
        /// one with combined flags, is ignored.
        /// </summary>
        void OnStreamAdded(SCFBinaryMsgStream msgStream)
        {
            if (_hardwareIDFilter.HasValue && _hardwareIDFilter.Value != msgStream.HardwareID)
                return;

            if (msgStream.ConnectionType == EVTARA.FIT.Communication.ConnectionType.USB)
            {
                OnComPortStreamAdded(msgStream);
            }
            else if (msgStream.ConnectionType == EVTARA.FIT.Communication.ConnectionType.TCP)
            {
                OnTCPStreamAdded(msgStream);
            }
            else if (msgStream.ConnectionType == EVTARA.FIT.Communication.ConnectionType.BT)
            {
                OnBTStreamAdded(msgStream);
            }
        }

        /// <summary>
        /// Applies the same filter as OnStreamAdded, so the removal of a filtered-out stream never
        /// touches an item.
        /// </summary>
        void OnStreamRemoved(SCFBinaryMsgStream msgStream)
        {
            if (_hardwareIDFilter.HasValue && _hardwareIDFilter.Value != msgStream.HardwareID)
                return;

            if (msgStream.ConnectionType == EVTARA.FIT.Communication.ConnectionType.USB)
            {
                OnComPortStreamRemoved(msgStream);
            }
            else if (msgStream.ConnectionType == EVTARA.FIT.Communication.ConnectionType.TCP)
            {
                OnTCPStreamRemoved(msgStream);
            }
            else if (msgStream.ConnectionType == EVTARA.FIT.Communication.ConnectionType.BT)
            {
                OnBTStreamRemoved(msgStream);
            }
        }

        /// <summary>
        /// For a responsive USB stream, this reuses the composite with the same serial number or
        /// creates one, attaches the stream as "USB", and points both input and output at it. USB
        /// therefore takes over from any TCP or BT route.
        /// </summary>
        private void OnComPortStreamAdded(SCFBinaryMsgStream comPortStream)
        {
            // An unresponsive USB stream always raises UnresponsiveDeviceArrived and is disposed
            // without joining a composite.
            if (comPortStream.IsNotResponding)
            {
                if (UnresponsiveDeviceArrived != null)
                {
                    UnresponsiveDeviceArrived(this, EventArgs.Empty);
                }
                comPortStream.Dispose();
                return;
            }

            var newCompositeStream = false;
            var existsAlready = false;
            SCFCompositeStream compositeStream;
            if (Items.ContainsKey(comPortStream.SerialNumber))
            {
                compositeStream = (SCFCompositeStream)Items[comPortStream.SerialNumber];
                existsAlready = true;
            }
            else
            {
                compositeStream = NewCompositeStream(comPortStream);
                newCompositeStream = true;
            }

            // if the unit is a Sidewinder with firmware build 1233 or above, enable USB heartbeat
            if (ShouldEnableUSBHeartbeat(comPortStream))
            {
                comPortStream.IsHeartbeatEnabled = true;
            }

            compositeStream.AddStream("USB", comPortStream);
            compositeStream.SetInput("USB");
            compositeStream.SetOutput("USB");

            // An existing composite gets the ULK text, which is sent after the route switch so
            // that it goes out over USB.
            if (existsAlready)
            {
                compositeStream.Send(new SCFBinaryMessage(null, System.Text.Encoding.UTF8.GetBytes("\rULK\r")));
            }

            // A new composite is added to Items only after its first stream and routes are set up.
            if (newCompositeStream)
            {
                AddItem(compositeStream);
            }
        }

        /// <summary>
        /// Identity is copied from the stream that created the composite; streams that join later
        /// do not change it.
        /// </summary>
        private static SCFCompositeStream NewCompositeStream(SCFBinaryMsgStream stream)
        {
            return new SCFCompositeStream
            {
                DeviceType = stream.DeviceType,
                Model = stream.Model,
                SerialNumber = stream.SerialNumber,
                FirmwareVersion = stream.FirmwareVersion,
            };
        }

        private void OnComPortStreamRemoved(SCFBinaryMsgStream comPortStream)
        {
            // this could happen if the device was never responsive
            if (comPortStream.SerialNumber == null)
                return;

            if (Items.ContainsKey(comPortStream.SerialNumber))
            {
                var compositeStream = (SCFCompositeStream)Items[comPortStream.SerialNumber];
                compositeStream.RemoveStream("USB");

                // A composite with no streams left is removed from Items and so disappears from
                // this discovery's items.
                if (compositeStream.StreamCount == 0)
                {
                    RemoveItem(compositeStream);
                }
                else
                {
                    // device just got unplugged from USB (a logical offline) - make sure the
                    // device is unlocked and we're back to the default input/output setup
                    if (compositeStream.TCPStream != null)
                    {
                        compositeStream.SetInput("TCP");
                        compositeStream.SetOutput("TCP");
                    }
                    else if (compositeStream.BTStream != null)
                    {
                        compositeStream.SetInput("BT");
                        compositeStream.SetOutput("BT");
                    }
                    // The ULK goes over whichever route was just chosen, with TCP preferred over
                    // BT. If neither is present, the routes are left as they were.
                    compositeStream.Send(new SCFBinaryMessage(null, System.Text.Encoding.UTF8.GetBytes("\rULK\r")));
                }
            }
        }

        private void OnTCPStreamAdded(SCFBinaryMsgStream tcpStream)
        {
            // For an unresponsive TCP or BT stream, the event is suppressed when the first
            // composite in Items already has a USB stream. That composite is chosen by enumeration
            // order, not by serial number.
            if (tcpStream.IsNotResponding)
            {
                var stream = Items.Values.OfType<SCFCompositeStream>().FirstOrDefault();
                if (stream == null || !stream.StreamNames.Contains("USB"))
                {
                    if (UnresponsiveDeviceArrived != null)
                    {
                        UnresponsiveDeviceArrived(this, EventArgs.Empty);
                    }
                }
                tcpStream.Dispose();
                return;
            }

            var newCompositeStream = false;
            var existsAlready = false;
            SCFCompositeStream compositeStream;
            if (Items.ContainsKey(tcpStream.SerialNumber))
            {
                compositeStream = (SCFCompositeStream)Items[tcpStream.SerialNumber];
                existsAlready = true;
            }
            else
            {
                compositeStream = NewCompositeStream(tcpStream);
                newCompositeStream = true;
            }

            // TCP connections always get heartbeat
            tcpStream.IsHeartbeatEnabled = true;

            compositeStream.AddStream("TCP", tcpStream);

            // TCP takes the input and output route only when no USB stream is attached; otherwise
            // it is added and the routes stay on USB.
            if (!compositeStream.StreamNames.Contains("USB"))
            {
                compositeStream.SetInput("TCP");
                compositeStream.SetOutput("TCP");
            }

            // ULK is sent whenever TCP joins an existing composite, over whatever route is
            // current, which can be USB.
            if (existsAlready)
            {
                compositeStream.Send(new SCFBinaryMessage(null, System.Text.Encoding.UTF8.GetBytes("\rULK\r")));
            }

            if (newCompositeStream)
            {
                AddItem(compositeStream);
            }
        }

        private void OnTCPStreamRemoved(SCFBinaryMsgStream tcpStream)
        {
            // this could happen if the device was never responsive
            if (tcpStream.SerialNumber == null)
                return;

            if (Items.ContainsKey(tcpStream.SerialNumber))
            {
                var compositeStream = (SCFCompositeStream)Items[tcpStream.SerialNumber];
                // Unlike USB removal, removing TCP changes no route and sends nothing; the
                // composite is dropped only when it is empty.
                compositeStream.RemoveStream("TCP");

                if (compositeStream.StreamCount == 0)
                {
                    RemoveItem(compositeStream);
                }
            }
        }

        private void OnBTStreamAdded(SCFBinaryMsgStream btStream)
        {
            if (btStream.IsNotResponding)
            {
                var stream = Items.Values.OfType<SCFCompositeStream>().FirstOrDefault();
                if (stream == null || !stream.StreamNames.Contains("USB"))
                {
                    if (UnresponsiveDeviceArrived != null)
                    {
                        UnresponsiveDeviceArrived(this, EventArgs.Empty);
                    }
                }
                btStream.Dispose();
                return;
            }

            // This follows the same steps as the TCP path, except that there is no
            // existing-composite flag and no ULK is sent.
            var newCompositeStream = false;
            SCFCompositeStream compositeStream;
            if (Items.ContainsKey(btStream.SerialNumber))
            {
                compositeStream = (SCFCompositeStream)Items[btStream.SerialNumber];
            }
            else
            {
                compositeStream = NewCompositeStream(btStream);
                newCompositeStream = true;
            }

            // BT connections always get heartbeat
            btStream.IsHeartbeatEnabled = true;

            compositeStream.AddStream("BT", btStream);

            if (!compositeStream.StreamNames.Contains("USB"))
            {
                compositeStream.SetInput("BT");
                compositeStream.SetOutput("BT");
            }

            // do not issue ULK for BT streams.  Pairing makes us think we need to do this, but we don't!

            if (newCompositeStream)
            {
                AddItem(compositeStream);
            }
        }

        /// <summary>
        /// Mirrors OnTCPStreamRemoved for the "BT" name.
        /// </summary>
        private void OnBTStreamRemoved(SCFBinaryMsgStream btStream)
        {
            // this could happen if the device was never responsive
            if (btStream.SerialNumber == null)
                return;

            if (Items.ContainsKey(btStream.SerialNumber))
            {
                var compositeStream = (SCFCompositeStream)Items[btStream.SerialNumber];
                compositeStream.RemoveStream("BT");

                if (compositeStream.StreamCount == 0)
                {
                    RemoveItem(compositeStream);
                }
            }
        }

        /// <summary>
        /// Returns true only for a Sidewinder whose FirmwareVersion is known and whose Build is at
        /// least 1233; build 1233 passes and 1232 does not. Setting the environment variable
        /// DisableUSBHeartbeat to "true", in any letter case, turns it off.
        /// </summary>
        private bool ShouldEnableUSBHeartbeat(SCFBinaryMsgStream comPortStream)
        {
            if (comPortStream.DeviceType == SCFDeviceType.Sidewinder &&
                comPortStream.FirmwareVersion != null &&
                comPortStream.FirmwareVersion.Build >= 1233)
            {
                if (MiscUtils.EqualsIgnoreCase(
                    System.Environment.GetEnvironmentVariable("DisableUSBHeartbeat"), "true"))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }
    }
}
