using EVTARA.FIT.Devices;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Whether the meter picks the wavelength itself. Setting it sends "SetAutoWaveMode"; the device's echo and
    /// every reading (which tells whether it was taken in auto-wavelength mode) update the value.
    /// </summary>
    internal class AutoWavelengthModeProperty : DeviceProperty<bool>
    {
        public AutoWavelengthModeProperty(ReadingValuesProperty readingValuesProp, ISendInterfaceMessage msgSender)
            : base("AutoWavelengthMode", "SetAutoWaveMode", msgSender)
        {
            readingValuesProp.MessageReceived += readingValuesProp_MessageReceived;
        }

        private void readingValuesProp_MessageReceived(IReadingValues readings)
        {
            OnInputMessage(new InterfaceMessage(MessageType, readings.IsAutoWavelength));
        }
    }
}
