// Stand-in for a device's USB cable: plugs a simulated device into the Android USB stand-in's device list.
namespace EVTARA.FIT.Stubs.Devices
{
    using System;
    using System.Threading;
    using Android.Hardware.Usb;

    /// <summary>
    /// A simulated device plugged into the USB host: its UsbDevice is in the UsbManager's list, the packets the app
    /// writes to its OUT endpoint go to the device, and what the device sends comes in at its IN endpoint.
    /// A device that restarts drops off the list for RestartMS and comes back as a new UsbDevice. Disposing unplugs it.
    /// </summary>
    public sealed class UsbPlug : IDisposable
    {
        /// <summary>How long a restarting device is off the bus.</summary>
        public const int RestartMS = 2000;

        private readonly UsbManager _usbManager;
        private readonly DeviceSimulator _device;
        private readonly string _deviceName;
        private readonly int _vendorId;
        private readonly int _productId;
        private readonly bool _cdc;
        private readonly int _packetSize;
        private UsbEndpoint _in;
        private UsbEndpoint _out;
        private volatile bool _unplugged;
        private volatile bool _disposed;

        /// <param name="cdc">A CDC device (control interface, then a data interface with OUT and IN endpoints), as the
        /// SCF microscopes are; else a HID device (one interface with IN and OUT endpoints), as the power meters are.</param>
        public UsbPlug(UsbManager usbManager, DeviceSimulator device, string deviceName, int vendorId, int productId, bool cdc, int packetSize)
        {
            _usbManager = usbManager;
            _device = device;
            _deviceName = deviceName;
            _vendorId = vendorId;
            _productId = productId;
            _cdc = cdc;
            _packetSize = packetSize;
            _device.Restarting += (s, e) => new Thread(Restart) { IsBackground = true, Name = deviceName + " restart" }.Start();
            PlugIn();
        }

        public UsbDevice UsbDevice { get; private set; }

        private void PlugIn()
        {
            _unplugged = false;
            _in = new UsbEndpoint(UsbAddressing.In, _packetSize);
            _out = new UsbEndpoint(UsbAddressing.Out, _packetSize);
            var interfaces = _cdc
                ? new[] { new UsbInterface(), new UsbInterface(_out, _in) }
                : new[] { new UsbInterface(_in, _out) };
            UsbDevice = new UsbDevice(_deviceName, _vendorId, _productId, interfaces);
            new Thread(ToDevice) { IsBackground = true, Name = _deviceName + " out" }.Start();
            new Thread(FromDevice) { IsBackground = true, Name = _deviceName + " in" }.Start();
            _usbManager.DeviceList.Add(_deviceName, UsbDevice);
        }

        private void ToDevice()
        {
            var output = _out;
            while (!_unplugged)
            {
                byte[] packet;
                if (output.Packets.TryTake(out packet, 100))
                    _device.Write(packet);
            }
        }

        private void FromDevice()
        {
            var input = _in;
            var buffer = new byte[input.MaxPacketSize];
            while (!_unplugged)
            {
                int count = _device.Read(buffer, 0, buffer.Length, 100);
                if (count > 0)
                {
                    var packet = new byte[count];
                    Array.Copy(buffer, packet, count);
                    input.Packets.Add(packet);
                }
            }
        }

        private void Restart()
        {
            Unplug();
            Thread.Sleep(RestartMS);
            if (!_disposed)
                PlugIn();
        }

        private void Unplug()
        {
            _unplugged = true;
            _usbManager.DeviceList.Remove(_deviceName);
            _device.Disconnected();
        }

        public void Dispose()
        {
            _disposed = true;
            Unplug();
        }
    }
}
