using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    /// <summary>
    /// Use to indicate the type of illumination to be used during calibration
    /// </summary>
    public enum LightingCalSupport
    {
        SingleLightingValue,
        AllLightingValues,
    }

    /// <summary>
    /// Describes the lighting enums used for the LightingCal.ste file 
    /// </summary>
    public enum LightingCalMode
    {
        LowLive,
        LowStill,
        HighLive,
        HighStill
    }

    public interface IHoleFinder
    {
        /// <summary>
        /// Is used to find hole that match or exceed FiberCircle description
        /// </summary>
        /// <param name="frame">Image data</param>
        /// <param name="profile">Hole size critera</param>
        /// <returns>If found, otherwise null</returns>
        FiberCircle Find(MicroscopeFrameData frame, InspectionProfile profile);

        /// <summary>
        /// Is used to calculate a matching hole relative to existing one based on current zoom
        /// </summary>
        /// <param name="fiberCircle">Matching hole to find at new zoom</param>
        /// <param name="frame">Image data</param>
        FiberCircle GetRelativeLocation(FiberCircle fiberCircle, MicroscopeFrameData frame);
    }
}
