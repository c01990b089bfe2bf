using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.USBPowerMeter
{
    public interface IReadingValues
    {
        /// <summary>
        /// The measured reading in dBm.
        /// </summary>
        double Reading { get; }
        /// <summary>
        /// Whether the device was in calibration mode when the value was measured.
        /// </summary>
        bool IsRefMode { get; }
        /// <summary>
        /// Whether we're in Watts mode.
        /// </summary>
        bool IsWattsMode { get; }
        /// <summary>
        /// The wavelength of the laser. (0, if auto-wavelength is enabled, -1 for a reference calibration).
        /// </summary>
        int Wavelength { get; }
        /// <summary>
        /// Whether the device was in auto-wavelength mode when the value was measured.
        /// </summary>
        bool IsAutoWavelength { get; }
        /// <summary>
        /// The frequency of the laser. (0, if auto-wavelength isn't enabled).
        /// </summary>
        int Frequency { get; }
        /// <summary>
        /// The determined reading type, based on the reading conditions.
        /// </summary>
        ReadingValueType ReadingType { get; }
        /// <summary>
        /// Any auxilary information that the device supports as string name/value pairs.
        /// </summary>
        IPropertyBag AuxInfo { get; }
        /// <summary>
        /// Whether the threshold had been exceeded when the value was measured; otherwise false.
        /// </summary>
        bool IsThresholdExceeded { get; }
        /// <summary>
        /// Purpose unknown.
        /// </summary>
        double ResistorValue { get; }
        /// <summary>
        /// The temperature of the device at time of measurement.
        /// </summary>
        double Temperature { get; }
    }
}
