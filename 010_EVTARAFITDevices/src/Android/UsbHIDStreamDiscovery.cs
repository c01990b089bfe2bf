/*
 * Specializes stream discovery for HID devices by passing a UsbHIDStream factory to the base as
 * its UsbStream factory.
 */
using System;
using System.Collections.Generic;

using Android.Hardware.Usb;

using EVTARA.FIT.Communication.Android;

namespace EVTARA.FIT.Devices.Android
{
    public class UsbHIDStreamDiscovery : UsbStreamDiscovery
    {
        public UsbHIDStreamDiscovery(IEnumerable<HardwareID> validHardwareIDs, Func<UsbDevice, UsbHIDStream> streamFactoryFunc) :
            base(validHardwareIDs, d => streamFactoryFunc(d))
        {
        }
    }
}
