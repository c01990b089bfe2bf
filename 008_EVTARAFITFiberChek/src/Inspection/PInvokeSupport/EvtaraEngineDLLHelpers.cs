/*
 * Declares a flags enum of microscope models and a serializable integer 3D point.
 */
using System;

namespace EVTARA.FIT.FiberChek.Inspection.PInvokeSupport
{
    [Flags]
    public enum MicroscopeType
    {
        DOLPHIN = 0x0001,
        MIC_STURGEON_2400 = 0x0002,
        MIC_STURGEON_2400L = 0x0004,
        MIC_STURGEON_2200 = 0x0008,
        MIC_STURGEON_2080 = 0x0010,
        /// <summary>
        /// 0x001E is 0x02|0x04|0x08|0x10, the four sturgeon bits, without DOLPHIN.
        /// </summary>
        MIC_STURGEON = 0x001E,
    };

    [Serializable()]
    public struct XYZPOINT
    {
        public int x;
        public int y;
        public int z;
    };
}
