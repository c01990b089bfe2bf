// Stand-in for a device's USB cable: plugs a simulated device into the Android USB stand-in's device list.
namespace EVTARA.FIT.Stubs.Devices
{
    using System;
    using System.Threading;
    using Android.Hardware.Usb;

    /// <summary>
    /// A simulated device plugged into the USB host: its UsbDevice is in the UsbManager's list, the packets the app
    /// writes to its OUT endpoint go to the device, and what the device sends comes in at its IN endpoint.
    /// Disposing unplugs it.
    /// </summary>
    public sealed class UsbPlug : IDisposable
    {
        private readonly UsbManager _usbManager;
        private readonly DeviceSimulator _device;
        private readonly UsbEndpoint _in;
        private readonly UsbEndpoint _out;
        private volatile bool _unplugged;

        /// <param name="cdc">A CDC device (control interface, then a data interface with OUT and IN endpoints), as the
        /// SCF microscopes are; else a HID device (one interface with IN and OUT endpoints), as the power meters are.</param>
        public UsbPlug(UsbManager usbManager, DeviceSimulator device, string deviceName, int vendorId, int productId, bool cdc, int packetSize)
        {
            _usbManager = usbManager;
            _device = device;
            _in = new UsbEndpoint(UsbAddressing.In, packetSize);
            _out = new UsbEndpoint(UsbAddressing.Out, packetSize);
            var interfaces = cdc
                ? new[] { new UsbInterface(), new UsbInterface(_out, _in) }
                : new[] { new UsbInterface(_in, _out) };
            UsbDevice = new UsbDevice(deviceName, vendorId, productId, interfaces);
            new Thread(ToDevice) { IsBackground = true, Name = deviceName + " out" }.Start();
            new Thread(FromDevice) { IsBackground = true, Name = deviceName + " in" }.Start();
            _usbManager.DeviceList.Add(deviceName, UsbDevice);
        }

        public UsbDevice UsbDevice { get; private set; }

        private void ToDevice()
        {
            while (!_unplugged)
            {
                byte[] packet;
                if (_out.Packets.TryTake(out packet, 100))
                    _device.Write(packet);
            }
        }

        private void FromDevice()
        {
            var buffer = new byte[_in.MaxPacketSize];
            while (!_unplugged)
            {
                int count = _device.Read(buffer, 0, buffer.Length, 100);
                if (count > 0)
                {
                    var packet = new byte[count];
                    Array.Copy(buffer, packet, count);
                    _in.Packets.Add(packet);
                }
            }
        }

        public void Dispose()
        {
            _unplugged = true;
            _usbManager.DeviceList.Remove(UsbDevice.DeviceName);
            _device.Disconnected();
        }
    }
}
