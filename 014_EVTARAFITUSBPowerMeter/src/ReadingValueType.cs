namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Enumeration of the possible reading value types measurable by an OPM device.
    /// </summary>
    public enum ReadingValueType
    {
        Unknown = 0,    // reading unknown -- value has not been spec'ed by firmware version, therefore needs to be determined by local logic.
        Valid,          // reading sucessfully taken.
        High,           // reading is above meter detector capabilities
        Low,            // reading is below meter detector capabilities
        Invalid,        // caused by forced wavelength calibration
        Abs,
        Disabled
    }
}
