// Stand-in for the Android host: with --devices, the simulated devices are plugged into the phone's USB port; with --wifi,
// the Wi-Fi adapter, with a power meter behind it.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Hardware.Usb;
using EVTARA.FIT.Stubs.Devices;

namespace AndroidHost
{
    /// <summary>
    /// Plugs a P5000i microscope (USB CDC, VID 1003 / PID 24857), a Minnow power meter (USB HID, VID 1003 /
    /// PID 8211), a Pacu Wi-Fi adapter (USB CDC, VID 5518 / PID 8195) and a Sidewinder handset (USB CDC, VID 5518 /
    /// PID 8196) into the USB host of the app's context; the app finds them through its own USB discovery. A test may
    /// hand it the microscope and the handset (ones it has set licensed) and unplug them. The microscopes plugged in (the
    /// P5000i's and the handset's) are kept for the host's endface command.
    /// </summary>
    public static class Devices
    {
        public static readonly List<P5000iSimulator> Microscopes = new List<P5000iSimulator>();

        public static UsbPlug[] PlugIn(P5000iSimulator microscope = null, HandsetSimulator handset = null)
        {
            var usbManager = (UsbManager)Android.App.Application.Context.GetSystemService(Context.UsbService);
            Microscopes.Add(microscope = microscope ?? new P5000iSimulator());
            Microscopes.Add(handset = handset ?? new HandsetSimulator { OPMConnected = true });
            return new[] { new UsbPlug(usbManager, microscope, "/dev/bus/usb/001/002", 1003, 24857, true, 16384),
                new UsbPlug(usbManager, new MinnowSimulator(), "/dev/bus/usb/001/003", 1003, 8211, false, 64),
                new UsbPlug(usbManager, new PacuSimulator(), "/dev/bus/usb/001/004", 5518, 8195, true, 512),
                new UsbPlug(usbManager, handset, "/dev/bus/usb/001/005", 5518, 8196, true, 16384) };
        }

        /// <summary>
        /// Plugs a Pacu Wi-Fi adapter (serial number 7A0453) alone into the USB host, a Minnow in its USB port B whose bytes
        /// are served over TCP on 127.0.0.1:5005, and a test's microscope (one it has set licensed), when given, in its
        /// port A, served on 127.0.0.1:5004. Disposing what it returns unplugs them.
        /// </summary>
        public static IDisposable[] PlugInWifi(P5000iSimulator microscope = null)
        {
            var usbManager = (UsbManager)Android.App.Application.Context.GetSystemService(Context.UsbService);
            var adapter = new PacuSimulator("7A0453") { PortB = "VID_03EB&PID_2013" };
            var plugs = new List<IDisposable> { new TcpDeviceListener(new MinnowSimulator(), 5005, 10) };
            if (microscope != null)
            {
                adapter.PortA = "VID_03EB&PID_6119";
                plugs.Add(new TcpDeviceListener(microscope, 5004));
            }
            plugs.Add(new UsbPlug(usbManager, adapter, "/dev/bus/usb/001/006", 5518, 8195, true, 512));
            return plugs.ToArray();
        }
    }
}
