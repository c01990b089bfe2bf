/*
 * Converts an inspection feature into a fixed-layout struct that can be passed to native code.
 * CopyFrom sets the shared radial extents and resets Passes. It then checks the feature's runtime
 * type and fills either the scratch or the particle block, which share the same bytes.
 */
using System.Runtime.InteropServices;
using EVTARA.FIT.FiberChek.Inspection;

namespace EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport
{
    /// <summary>
    /// Explicit offsets put particleData and scratchData both at byte 16, so they overlay each
    /// other like a union; only the block named by type holds valid data.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 2)]
    public struct Feature
    {
        [FieldOffset(0)] public byte Passes;
        [FieldOffset(4)] public float MinRadiusUM;
        [FieldOffset(8)] public float MaxRadiusUM;
        /// <summary>
        /// Marshalled as a 4-byte integer so the native side can read which overlay at offset 16 to
        /// use.
        /// </summary>
        [FieldOffset(12), MarshalAs(UnmanagedType.I4)] public FeatureType type;

        [FieldOffset(16)] public ParticleData particleData;
        [FieldOffset(16)] public ScratchData scratchData;

        /// <summary>Copy from inspection feature</summary>
        public void CopyFrom(Inspection.Feature feature)
        {
            MaxRadiusUM = (float) feature.MaxRadialExtent;
            MinRadiusUM = (float) feature.MinRadialExtent;
            Passes = 0;
            // Scratch is tested before Defect; a feature of neither kind gets only the radii and
            // Passes written.
            if (feature is Scratch)
            {
                type = FeatureType.SCRATCH;
                Scratch scratchFeature = (feature as Scratch);
                // The bool is encoded as byte 1 or 0.
                scratchData.IntersectsCore = (byte)(scratchFeature.IntersectsCore ? 0x01 : 0x00);
                scratchData.LengthUM = (float) scratchFeature.Length;
                scratchData.Quality = (float) scratchFeature.Quality;
                scratchData.WidthUM = (float) scratchFeature.Width;
                scratchData.X1UM = (float) scratchFeature.X1;
                scratchData.X2UM = (float) scratchFeature.X2;
                scratchData.Y1UM = (float) scratchFeature.Y1;
                scratchData.Y2UM = (float) scratchFeature.Y2;
                // Any scratch type other than Dark maps to LIGHT.
                scratchData.Polarity = (scratchFeature.ScratchType == Inspection.ScratchType.Dark)
                                           ? ScratchType.DARK
                                           : ScratchType.LIGHT;
            }
            else if (feature is Defect)
            {
                type = FeatureType.PARTICLE;
                Defect defectFeature = feature as Defect;
                particleData.AreaUM2 = (float) defectFeature.Area;
                particleData.DiameterUM = (float) defectFeature.Diameter;
                // Any defect type other than Chip becomes DIRT.
                particleData.Kind = defectFeature.DefectType == DefectType.Chip ? ParticleType.CHIP : ParticleType.DIRT;
                // The hole radii repeat the same radial extents written to the common fields
                // above.
                particleData.MaxRadiusHoleUM = (float) defectFeature.MaxRadialExtent;
                particleData.MinRadiusHoleUM = (float) defectFeature.MinRadialExtent;
                particleData.XCentroidUM = (float) defectFeature.XCentroid;
                particleData.YCentroidUM = (float) defectFeature.YCentroid;
            }
        }
    }
}
