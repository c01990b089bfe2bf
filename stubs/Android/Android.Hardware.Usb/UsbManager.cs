// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Android.Hardware.Usb
{
    /// <summary>The USB host: the attached devices (a device simulator adds and removes them); every attached device is permitted.</summary>
    public class UsbManager : Java.Lang.Object
    {
        internal static readonly UsbManager Service = new UsbManager();

        public UsbManager()
        {
            DeviceList = new ConcurrentDictionary<string, UsbDevice>();
        }

        public IDictionary<string, UsbDevice> DeviceList { get; private set; }

        public bool HasPermission(UsbDevice device)
        {
            return DeviceList.ContainsKey(device.DeviceName);
        }

        public UsbDeviceConnection OpenDevice(UsbDevice device)
        {
            return HasPermission(device) ? new UsbDeviceConnection() : null;
        }
    }
}
