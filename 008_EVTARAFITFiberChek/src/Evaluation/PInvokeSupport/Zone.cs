/*
 * Mirrors a native zone record for interop. The sequential layout fixes the field order, so the
 * fields must match the native definition one for one. CopyFrom fills every field from an
 * InspectionZone, narrowing each measurement to a float in microns and storing flags as the
 * integers 0 or 1.
 */
using System;
using System.Runtime.InteropServices;

namespace EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport
{
    [StructLayoutAttribute(LayoutKind.Sequential)] //default
    public struct Zone
    {
        /// <summary>
        /// Booleans are held as Int32 values of 0 or 1, so each takes a fixed four bytes on both
        /// sides.
        /// </summary>
        public Int32 IsActive;
        /// <summary>
        /// The name is marshaled inline as a fixed buffer of 41 characters. ByValTStr keeps room
        /// for the terminating null, so names longer than 40 characters are cut.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40+ 1)]
        public string Name;
        public float IdUM;
        public float OdUM;
        /// <summary>
        /// Holds a packed ARGB value from Color.ToArgb; for example, opaque red is 0xFFFF0000,
        /// which reads as a negative Int32.
        /// </summary>
        public Int32 Color;
        public Int32 HasExclusionZone;
        public float ExclusionIdUM;
        public float ExclusionOdUM;

        public float MaxDirtDiamUM;
        public float MaxDirtAreaUM2; // UM2 == Microns Squared
        public float MaxSumDirtDiamUM;
        public float MaxSumDirtAreaUM2;
        public float MinDirtDiamUM;
        public float MinDirtAreaUM2;
        public Int32 MaxNumDirt;
        public float MaxChipExtentUM;
        public float MaxChipDiamUM;
        public float MaxChipAreaUM2;
        public float MaxSumChipExtentUM;
        public float MaxSumChipDiamUM;
        public float MaxSumChipAreaUM2;
        public float MinChipExtentUM;
        public float MinChipDiamUM;
        public float MinChipAreaUM2;
        public Int32 MaxNumChip;
        public float MaxDefectDiamUM;
        public float MaxSumDefectAreaUM2;
        public float MinDefectDiamUM;
        public Int32 MaxNumDefect;
        public float MaxScratchWidthUM;
        public float MinScratchWidthUM;
        public Int32 MaxNumScratch;

        /// <summary>
        /// Zone is a struct, so call this on a variable or array element. If it is called on a
        /// copy, such as a value returned from a property, the writes are lost.
        /// </summary>
        public void CopyFrom(EVTARA.FIT.FiberChek.Profiles.InspectionZone zone)
        {
            IdUM = (float)zone.InnerDiameter;
            // Any zone copied in is marked active; this method has no path that leaves it
            // inactive.
            IsActive = 1;
            Color = zone.OuterDiameterColor.ToArgb();
            HasExclusionZone = zone.HasExclusionZone ? 1 : 0;
            ExclusionIdUM = (float)zone.ExclusionZoneInnerDiameter;
            ExclusionOdUM = (float)zone.ExclusionZoneOuterDiameter;
            MaxChipAreaUM2 = (float)zone.MaximumChipArea;
            MaxChipDiamUM = (float)zone.MaximumChipDiameter;
            MaxChipExtentUM =(float)zone.MaximumChipRadialExtent;
            MaxDefectDiamUM =  (float)zone.MaximumDefectDiameter;
            MaxDirtAreaUM2 = (float)zone.MaximumDirtArea;
            MaxDirtDiamUM =  (float)zone.MaximumDirtDiameter;
            MaxNumChip = zone.MaximumNumChipParticles;
            MaxNumDefect = zone.MaximumNumDefectParticles;
            MaxNumDirt = zone.MaximumNumDirtParticles;
            MaxNumScratch = zone.MaximumNumScratches;
            MaxScratchWidthUM =  (float)zone.MaximumScratchWidth;
            MaxSumChipAreaUM2 = (float)zone.MaximumChipAreaSum;
            MaxSumChipDiamUM = (float)zone.MaximumChipDiameterSum;
            MaxSumChipExtentUM =  (float)zone.MaximumChipRadialExtentSum;
            MaxSumDefectAreaUM2 = (float)  zone.MaximumDefectAreaSum;
            MaxSumDirtAreaUM2 = (float) zone.MaximumDirtAreaSum;
            MaxSumDirtDiamUM =  (float)zone.MaximumDirtDiameterSum;

            MinChipAreaUM2 = (float)zone.MinimumChipArea;
            MinChipDiamUM = (float)zone.MinimumChipDiameter;
            MinChipExtentUM =(float)zone.MinimumChipRadialExtent;
            MinDefectDiamUM =  (float)zone.MinimumDefectDiameter;
            MinDirtAreaUM2 = (float)zone.MinimumDirtArea;
            MinDirtDiamUM =  (float)zone.MinimumDirtDiameter;
            MinScratchWidthUM =  (float)zone.MinimumScratchWidth;
            Name = zone.Name;
            OdUM = (float)zone.OuterDiameter;
        }
    }
}
