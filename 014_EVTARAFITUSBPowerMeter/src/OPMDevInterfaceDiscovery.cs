/*
 * Builds power meter interfaces from the byte streams of another discovery. Streams listed at
 * construction and streams that arrive later are switched on their StreamFormat property into a
 * Minnow or PowerChek interface. A removed stream drops its interface. Interfaces are keyed by
 * ConnectionPathID, while removal looks one up by the stream's ConnectionString.
 */
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Turns the byte streams of power meters (by their "StreamFormat": Minnow or PowerChek) into device interfaces,
    /// for <see cref="OPMDeviceHostDiscovery"/>.
    /// </summary>
    public class OPMDevInterfaceDiscovery : DiscoveryBase<IOPMDeviceInterface, object>
    {
        public OPMDevInterfaceDiscovery(IDiscovery<IMessageStream<byte[]>> byteStreamDisco)
            : base(i => i.ConnectionPathID)
        {
            foreach (var byteStream in byteStreamDisco.GetAvailableItems())
            {
                AddByteStream(byteStream);
            }
            // The handlers are attached after the streams already available have been added.
            byteStreamDisco.ItemArrived += (sender, e) => AddByteStream(e);
            byteStreamDisco.ItemRemoved += (sender, e) => RemoveByteStream(e);
        }

        private void AddByteStream(IMessageStream<byte[]> byteStream)
        {
            // A stream without a StreamFormat, or with a non-string one, gives null here. Like any
            // other unknown format, it matches no case and gets no interface.
            switch (byteStream.Properties.Get("StreamFormat") as string)
            {
                case StreamFormats.Minnow:
                    AddItem(new MinnowDeviceInterface(byteStream, this));
                    break;
                case StreamFormats.PowerChek:
                    AddItem(new PowerChekDeviceInterface(byteStream, this));
                    break;
            }
        }

        private void RemoveByteStream(IMessageStream<byte[]> byteStream)
        {
            // If the lookup gives null, nothing is removed.
            var devInterface = Items.Get(byteStream.ConnectionString);
            if (devInterface != null)
                RemoveItem(devInterface);
        }
    }
}
