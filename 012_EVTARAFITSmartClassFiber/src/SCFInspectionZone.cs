/*
 * Holds the limits for one ring-shaped zone lying between an inner and an outer diameter. All
 * values are independent settable properties with no validation, so nothing keeps the inner
 * diameter below the outer one or each minimum at or below its maximum. Limits are grouped by
 * defect kind (general defects, scratches, dirt, chips). Each group has size bounds, sums and a
 * count.
 */
using System.Xml.Serialization;

namespace EVTARA.FIT.SmartClassFiber
{
    public class SCFInspectionZone
    {
        public string Name { get; set; }
        public double InnerDiameter { get; set; }
        public double OuterDiameter { get; set; }
        public int OuterDiameterColor { get; set; }
        public double MinimumDefectDiameter { get; set; }
        public double MaximumDefectDiameter { get; set; }
        public double MaximumDefectAreaSum { get; set; }
        public int MaximumNumDefectParticles { get; set; }
        public double MinimumScratchWidth { get; set; }
        public double MaximumScratchWidth { get; set; }
        public int MaximumNumScratches { get; set; }
        public double MinimumDirtDiameter { get; set; }
        public double MaximumDirtDiameter { get; set; }
        public double MaximumDirtDiameterSum { get; set; }
        public double MinimumDirtArea { get; set; }
        public double MaximumDirtArea { get; set; }
        public double MaximumDirtAreaSum { get; set; }
        public int MaximumNumDirtParticles { get; set; }
        public double MinimumChipDiameter { get; set; }
        public double MaximumChipDiameter { get; set; }
        public double MaximumChipDiameterSum { get; set; }
        public double MinimumChipRadialExtent { get; set; }
        public double MaximumChipRadialExtent { get; set; }
        public double MaximumChipRadialExtentSum { get; set; }
        public double MinimumChipArea { get; set; }
        public double MaximumChipArea { get; set; }
        public double MaximumChipAreaSum { get; set; }
        public int MaximumNumChipParticles { get; set; }
        /// <summary>
        /// The flag and the two exclusion diameters are stored separately; setting the diameters
        /// does not turn this on.
        /// </summary>
        public bool HasExclusionZone { get; set; }
        public double ExclusionZoneInnerDiameter { get; set; }
        public double ExclusionZoneOuterDiameter { get; set; }
    }
}
