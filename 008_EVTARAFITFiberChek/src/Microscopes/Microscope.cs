using System;
using EVTARA.FIT.FiberChek.Profiles;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    /// <summary>
    /// Provides different data types associated with frame video capture
    /// </summary>
    public enum VideoState
    {
        Off = 0,
        Standby,
        On,
    }

    /// <summary>
    /// Provides different types of calibration supported
    /// </summary>
    [Flags]
    public enum CalibrationMode
    {
        None = 0,
        Lighting = 0x01,
        Spatial = 0x02,
        Calibration = Lighting | Spatial,
    }
}
