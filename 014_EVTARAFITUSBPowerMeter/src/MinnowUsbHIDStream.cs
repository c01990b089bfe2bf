/*
 * USB HID stream for Minnow devices, built on UsbHIDStream with the shared UsbManager. It records
 * the device's vendor and product IDs as "HardwareID" and sets "StreamFormat" to "Minnow" in
 * Properties.
 */
using Android.Hardware.Usb;
using EVTARA.FIT.Communication.Android;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Devices.Android;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Stream based off UsbHIDStream, customized for Minnow.
    /// </summary>
    public class MinnowUsbHIDStream : UsbHIDStream
    {
        public MinnowUsbHIDStream(UsbDevice usbDevice)
            : base(usbDevice, UsbDeviceDiscovery.UsbManager, 8)
        {
            HardwareID hwID = new HardwareID(usbDevice.VendorId, usbDevice.ProductId);
            Properties.Add("HardwareID", hwID);

            Properties.Add("StreamFormat", "Minnow");
        }
    }
}
