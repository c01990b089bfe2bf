/*
 * Keeps the Wavelength property in step with incoming readings. Each message from
 * ReadingValuesProperty stores the reading's wavelength as the returned value, marks the value
 * initialized, and calls every registered change handler only when the wavelength differs from the
 * previous one.
 */
using System;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.USBPowerMeter
{
    internal class WavelengthProperty : DeviceProperty<int>
    {
        public WavelengthProperty(ReadingValuesProperty readingValuesProp, ISendInterfaceMessage msgSender)
            : base("Wavelength", "Wavelength", msgSender)
        {
            readingValuesProp.MessageReceived += readingValuesProp_MessageReceived;
        }

        private void readingValuesProp_MessageReceived(IReadingValues readings)
        {
            int wave = readings.Wavelength;
            _returnedValue = wave;
            ValueInitialized = true;

            // After a reading at 1310, another reading at 1310 raises nothing, and a reading at
            // 1550 then raises one change from 1310 to 1550.
            if (wave != _oldValue)
            {
                PropertyChangedEventArgs<int> args = new PropertyChangedEventArgs<int>(Name, _oldValue, wave);
                foreach (Delegate handler in _propertyChangedHandlers)
                {
                    handler.DynamicInvoke(new object[] { this, args });
                }
            }
            _oldValue = wave;
        }


    }
}
