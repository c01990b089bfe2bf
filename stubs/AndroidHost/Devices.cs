// Stand-in for the Android host: with --devices, the simulated devices are plugged into the phone's USB port.
using Android.Content;
using Android.Hardware.Usb;
using EVTARA.FIT.Stubs.Devices;

namespace AndroidHost
{
    /// <summary>
    /// Plugs a P5000i microscope (USB CDC, VID 1003 / PID 24857), a Minnow power meter (USB HID, VID 1003 / PID 8211)
    /// and a Sidewinder handset (USB CDC, VID 5518 / PID 8196) into the USB host of the app's context; the app finds
    /// them through its own USB discovery.
    /// </summary>
    public static class Devices
    {
        public static void PlugIn()
        {
            var usbManager = (UsbManager)Android.App.Application.Context.GetSystemService(Context.UsbService);
            new UsbPlug(usbManager, new P5000iSimulator(), "/dev/bus/usb/001/002", 1003, 24857, true, 16384);
            new UsbPlug(usbManager, new MinnowSimulator(), "/dev/bus/usb/001/003", 1003, 8211, false, 64);
            new UsbPlug(usbManager, new HandsetSimulator(), "/dev/bus/usb/001/004", 5518, 8196, true, 16384);
        }
    }
}
