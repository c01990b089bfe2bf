using EVTARA.FIT.Devices;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// The type of the meter, as the device reports it; until then the type the host assumes. A handset's (ORCA) meter
    /// reports none: its type is known from the start (OPMDeviceHost.GetDeviceType).
    /// </summary>
    internal class DeviceTypeProperty : ReadOnlyDeviceProperty<DeviceType>
    {
        public DeviceTypeProperty(DeviceType assumedType, ISendInterfaceMessage msgSender)
            : base("DeviceType", "DeviceType", msgSender, assumedType, null)
        {
            ValueInitialized = assumedType == DeviceType.ORCA;
        }
    }
}
