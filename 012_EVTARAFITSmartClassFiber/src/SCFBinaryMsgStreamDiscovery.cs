/*
 * Wraps a byte-stream discovery and exposes SCF message streams built on the byte streams it
 * reports. Each arriving byte stream whose "StreamFormat" property is "SCF" becomes the shared
 * adapter from SCFBinaryMsgStream.Get and may have its device info filled in. It is then either
 * reported as unresponsive by hardware ID and disposed, or added to the base item set keyed by
 * connection string. Removals look the stream up by that key, and the explicit
 * IDiscovery<ISCFBinaryMsgStream> events fire after the base notifications.
 */
using System;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Devices;
using System.Collections.Generic;

namespace EVTARA.FIT.SmartClassFiber
{
    public class SCFBinaryMsgStreamDiscovery : 
        DiscoveryBase<SCFBinaryMsgStream, string>, IDetachable, 
        IDiscovery<ISCFBinaryMsgStream>
    {
        private IDiscovery<IMessageStream<byte[]>> _byteStreamDisco;

        private EventHandler45<ISCFBinaryMsgStream> _itemArrivedEvent;
        private EventHandler45<ISCFBinaryMsgStream> _itemRemovedEvent;

        public event EventHandler45<HardwareID> UnresponsiveDeviceConnected;

        /// <summary>
        /// The unresponsive handler is attached and existing byte streams are processed before
        /// subscribing to arrivals, so devices already present are handled the same way as later
        /// ones.
        /// </summary>
        public SCFBinaryMsgStreamDiscovery(IDiscovery<IMessageStream<byte[]>> byteStreamDisco,
            EventHandler45<HardwareID> unresponsiveDeviceHandler = null, bool populateDeviceInfo = true) 
            : base(s => s.ConnectionString)
        {
            if (unresponsiveDeviceHandler != null)
            {
                UnresponsiveDeviceConnected += unresponsiveDeviceHandler;
            }

            PopulateDeviceInfo = populateDeviceInfo;

            _byteStreamDisco = byteStreamDisco;

            foreach (var byteStream in byteStreamDisco.GetAvailableItems())
            {
                AddByteStream(byteStream);
            }
            byteStreamDisco.ItemArrived += byteStreamDisco_ItemArrived;
            byteStreamDisco.ItemRemoved += byteStreamDisco_ItemRemoved;
        }

        private void byteStreamDisco_ItemArrived(object sender, IMessageStream<byte[]> e)
        {
            AddByteStream(e);
        }

        private void byteStreamDisco_ItemRemoved(object sender, IMessageStream<byte[]> e)
        {
            RemoveByteStream(e);
        }

        private void AddByteStream(IMessageStream<byte[]> byteStream)
        {
            // Other formats are ignored, so only SCF byte streams ever become items.
            var format = (byteStream.Properties.Get("StreamFormat") as string);
            if (format != "SCF")
                return;

            var stream = SCFBinaryMsgStream.Get(byteStream);

            if (PopulateDeviceInfo)
            {
                SCFUtils.PopulateDeviceInfo(stream);
            }

            // Without an UnresponsiveDeviceConnected subscriber, an unresponsive stream is added
            // like any other.
            if (stream.IsNotResponding && UnresponsiveDeviceConnected != null)
            {
                var hardwareId = GetHardwareID(byteStream);
                UnresponsiveDeviceConnected(this, hardwareId);
                stream.Dispose();
            }
            else
            {
                AddItem(stream);
            }
        }
        private void RemoveByteStream(IMessageStream<byte[]> byteStream)
        {
            // Streams that were never added, such as non-SCF or reported unresponsive ones, are
            // not found, and nothing happens.
            var stream = Items.Get(byteStream.ConnectionString);
            if (stream != null)
                RemoveItem(stream);
        }

        private static HardwareID GetHardwareID(IMessageStream<byte[]> byteStream)
        {
            // Stays the default HardwareID when the property is missing or of another type.
            var hardwareId = default(HardwareID);

            if (byteStream.Properties.ContainsKey("HardwareID"))
            {
                var hardwareObj = byteStream.Properties["HardwareID"];
                if (hardwareObj is EVTARA.FIT.Devices.HardwareID)
                    hardwareId = (EVTARA.FIT.Devices.HardwareID)hardwareObj;
            }

            return hardwareId;
        }

        public void Detach(bool recursive = true)
        {
            // The cast is taken before the field is cleared, so a recursive detach still reaches
            // the inner discovery; a second call finds nothing to unsubscribe or detach.
            var detachableDisco = _byteStreamDisco as IDetachable;
            if (_byteStreamDisco != null)
            {
                _byteStreamDisco.ItemArrived -= byteStreamDisco_ItemArrived;
                _byteStreamDisco.ItemRemoved -= byteStreamDisco_ItemRemoved;

                _byteStreamDisco = null;
            }

            if (recursive && detachableDisco != null)
                detachableDisco.Detach(recursive);
        }

        public bool PopulateDeviceInfo { get; set; }

        protected override void OnItemArrived(SCFBinaryMsgStream item)
        {
            // Base handling runs first, then subscribers of the interface event.
            base.OnItemArrived(item);
            if (_itemArrivedEvent != null)
                _itemArrivedEvent(this, item);
        }

        protected override void OnItemRemoved(SCFBinaryMsgStream item)
        {
            base.OnItemRemoved(item);
            if (_itemRemovedEvent != null)
                _itemRemovedEvent(this, item);
        }


        IEnumerable<ISCFBinaryMsgStream> IDiscovery<ISCFBinaryMsgStream>.GetAvailableItems()
        {
            return GetAvailableItems();
        }

        event EventHandler45<ISCFBinaryMsgStream> IDiscovery<ISCFBinaryMsgStream>.ItemArrived
        {
            add { _itemArrivedEvent += value; }
            remove { _itemArrivedEvent -= value; }
        }

        event EventHandler45<ISCFBinaryMsgStream> IDiscovery<ISCFBinaryMsgStream>.ItemRemoved
        {
            add { _itemRemovedEvent += value; }
            remove { _itemRemovedEvent -= value; }
        }
    }
}
