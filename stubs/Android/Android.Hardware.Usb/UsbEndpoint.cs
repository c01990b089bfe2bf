// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System.Collections.Concurrent;

namespace Android.Hardware.Usb
{
    public class UsbEndpoint : Java.Lang.Object
    {
        public UsbEndpoint(UsbAddressing direction, int maxPacketSize)
        {
            Direction = direction;
            MaxPacketSize = maxPacketSize;
            Packets = new BlockingCollection<byte[]>();
        }

        public UsbAddressing Direction { get; private set; }

        public int MaxPacketSize { get; private set; }

        /// <summary>The byte pipe of the endpoint: packets the device sends (In) or receives (Out); a device simulator takes from or adds to it.</summary>
        public BlockingCollection<byte[]> Packets { get; private set; }
    }
}
