// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;

namespace Android.Hardware.Usb
{
    /// <summary>An open device: bulk transfers move packets through the endpoints' byte pipes.</summary>
    public class UsbDeviceConnection : Java.Lang.Object
    {
        private volatile bool _closed;

        public bool ClaimInterface(UsbInterface intf, bool force)
        {
            return !_closed;
        }

        /// <returns>The number of bytes moved, or -1 on timeout or when closed (timeout 0 waits indefinitely).</returns>
        public int BulkTransfer(UsbEndpoint endpoint, byte[] buffer, int length, int timeout)
        {
            if (_closed)
                return -1;

            if (endpoint.Direction == UsbAddressing.Out)
            {
                var packet = new byte[length];
                Array.Copy(buffer, packet, length);
                endpoint.Packets.Add(packet);
                return length;
            }

            byte[] received;
            if (!endpoint.Packets.TryTake(out received, timeout > 0 ? timeout : -1))
                return -1;

            int count = Math.Min(length, received.Length);
            Array.Copy(received, buffer, count);
            return count;
        }

        public int ControlTransfer(UsbAddressing requestType, int request, int value, int index, byte[] buffer, int length, int timeout)
        {
            return _closed ? -1 : length;
        }

        public void Close()
        {
            _closed = true;
        }
    }
}
