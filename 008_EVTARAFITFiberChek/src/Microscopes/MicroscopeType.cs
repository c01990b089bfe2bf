/*
 * Lists microscope models as sequential values from zero, with aliases sharing one value.
 */
using System;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    [Serializable]
    public enum MicroscopeType
    {
        FBP = 0,
        FBPi,
        FV,
        FV400XL,
        FV200X,
        FV80X,
        FVi,
        FV400XLi,
        FV200Xi,
        FV80Xi,
        FIP400,
        DaisyNT,
        Probender,
        SNAPNT,
        FiberView,
        /// <summary>
        /// These four aliases equal FBPi, value 1.
        /// </summary>
        P5000i = FBPi,
        HandHeld = FBPi,
        Compact = FBPi,
        Legacy = FBPi,
    }
}
