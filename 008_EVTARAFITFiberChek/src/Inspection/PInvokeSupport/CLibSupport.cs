/*
 * Defines the sequential-layout structures passed to the image engine, a set of OPTICAL_SYSTEM
 * presets, and helpers that translate managed microscope and fiber enums into their native
 * counterparts. Contrast enhancement picks one of six 256-entry lookup tables and hands it to the
 * native EnhanceImageContrast. It chooses by the Sidewinder flag first, then by whether the
 * microscope is FBPi, then by fiber type, with a fallback for each family. The tables are built
 * once, in ContrastLUT's static constructor, from a three-segment linear curve. The fiber helpers
 * map a FiberType to a FiberKind and expand a FiberKind bit mask into a list of FiberType values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Graphix;


namespace EVTARA.FIT.FiberChek.Inspection.PInvokeSupport
{
	/// <summary>
	/// IMAGE structure for image data and properties
	/// </summary>
	/// <remarks>IMAGE structure from PInvoke definition file</remarks>
	[StructLayout(LayoutKind.Sequential)]
    [Serializable]
	public struct IMAGE
	{
		/// <summary>
		/// Width in pixels of the image
		/// </summary>
		public uint Width;
		/// <summary>
		/// Height in pixels of the image
		/// </summary>
		public uint Height;
		/// <summary>
		/// Number of nanometers per pixel
		/// </summary>
		public float NMPerPixel;
		/// <summary>
		/// Frame sequence of the image
		/// </summary>
		/// <remarks>Should be zero</remarks>
		public uint Sequence; 
		/// <summary>
		/// Image data
		/// </summary>
        [System.Xml.Serialization.XmlIgnore]
		public byte[] Data;

		/// <summary>
		/// Sets only the header fields and leaves Data null; the pixel bytes are assigned
		/// afterwards or, for LoadInputImage, passed as a separate array.
		/// </summary>
		public IMAGE(uint width, uint height, float nmPerPixel, uint sequence)
		{
			Width = width;
			Height = height;
			NMPerPixel = nmPerPixel;
			Sequence = sequence;
			Data = null;
		}
	};
    /// <summary>
    /// Sequential layout keeps the three Int32 fields in declaration order when the structure is
    /// marshalled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [Serializable]
    public struct OPTICAL_SYSTEM
    {
        public Int32 EdgeSlope;
        public Int32 BlurSlope;
        public Int32 Camera;
        public OPTICAL_SYSTEM(Int32 edgeSlope, Int32 blurSlope, Int32 camera)
        {
            this.EdgeSlope = edgeSlope;
            this.BlurSlope = blurSlope;
            this.Camera = camera;
        }

    }

    /// <summary>
    /// Ready-made OPTICAL_SYSTEM values, each pairing two slope numbers with a camera code from the
    /// private constants below. Presets with the same slopes, such as Probe_SCF and Probe_Legacy,
    /// differ only in that camera code.
    /// </summary>
    public class CLibFocusSupportedOptics
    {
        /// <summary>
        /// Camera codes stored in OPTICAL_SYSTEM.Camera. SCF_Bin1_Skip1 is 0, which is also the
        /// value a default OPTICAL_SYSTEM holds.
        /// </summary>
        private const int SCF_Bin1_Skip1 = 0;
        private const int Legacy_Bin1_Skip0 = 1;
        private const int Legacy_Bin0_Skip0 = 2;
        public static OPTICAL_SYSTEM Probe_SCF = new OPTICAL_SYSTEM(602, 344, 0);
        public static OPTICAL_SYSTEM Sturgeon_400X = new OPTICAL_SYSTEM(726, -130, 0);
        public static OPTICAL_SYSTEM Sturgeon_400X_LONG = new OPTICAL_SYSTEM(659, 214, 0);
        public static OPTICAL_SYSTEM Sturgeon_200X = new OPTICAL_SYSTEM(622, 368, 0);
        public static OPTICAL_SYSTEM Sturgeon_80X = new OPTICAL_SYSTEM(611, 161, 0);
        public static OPTICAL_SYSTEM Probe_Legacy = new OPTICAL_SYSTEM(602, 344, Legacy_Bin0_Skip0);
        public static OPTICAL_SYSTEM Probe_Legacy_AB = new OPTICAL_SYSTEM(601, 344, Legacy_Bin1_Skip0);
        public static OPTICAL_SYSTEM Benchtop_400X = new OPTICAL_SYSTEM(726, -130, Legacy_Bin0_Skip0);
        public static OPTICAL_SYSTEM Benchtop_400X_LONG = new OPTICAL_SYSTEM(659, 214, Legacy_Bin0_Skip0);
        public static OPTICAL_SYSTEM Benchtop_200X = new OPTICAL_SYSTEM(622, 368, Legacy_Bin0_Skip0);
        public static OPTICAL_SYSTEM Benchtop_80X = new OPTICAL_SYSTEM(611, 161, Legacy_Bin0_Skip0);
        public static OPTICAL_SYSTEM Benchtop_AB_400X = new OPTICAL_SYSTEM(726, -130, Legacy_Bin1_Skip0);
        public static OPTICAL_SYSTEM Benchtop_AB_400X_LONG = new OPTICAL_SYSTEM(659, 213, Legacy_Bin1_Skip0);
        public static OPTICAL_SYSTEM Benchtop_AB_200X = new OPTICAL_SYSTEM(622, 368, Legacy_Bin1_Skip0);
        public static OPTICAL_SYSTEM Benchtop_AB_80X = new OPTICAL_SYSTEM(611, 161, Legacy_Bin1_Skip0); 

    }

    /// <summary>
    /// Support variables and methods for using the C++ library.
    /// </summary>
    public class CLibSupport
    {
        /// <summary>
        /// Converts a managed type into what is needed by the PInvoke call.
        /// </summary>
        /// <param name="type">Microscope type.</param>
        /// <returns>Converted microscope type.</returns>
        public static MicroscopeType ConvertMicroscopeType(EVTARA.FIT.FiberChek.Microscopes.MicroscopeType type)
        {
            // Only the four listed FV models get their own native value; every other input, FBPi
            // included, maps to DOLPHIN. The unqualified return type resolves to the
            // MicroscopeType declared in this namespace, not the Microscopes type used for the
            // parameter.
            switch(type)
            {
                case EVTARA.FIT.FiberChek.Microscopes.MicroscopeType.FVi:
                    return MicroscopeType.MIC_STURGEON_2400;
                case EVTARA.FIT.FiberChek.Microscopes.MicroscopeType.FV400XLi:
                    return MicroscopeType.MIC_STURGEON_2400L;
                case EVTARA.FIT.FiberChek.Microscopes.MicroscopeType.FV200Xi:
                    return MicroscopeType.MIC_STURGEON_2200;
                case EVTARA.FIT.FiberChek.Microscopes.MicroscopeType.FV80Xi:
                    return MicroscopeType.MIC_STURGEON_2080;
                default:
                    return MicroscopeType.DOLPHIN;
            }
        }

        /// <summary>
        /// Converts and processes the image for Sturgeon microscope systems.
        ///
        /// Rules:
		///   AFI is 0-Byte Benchtop
        ///    if probe or benchtop, and ribbon, use ribbon tables
        ///    otherwise use AFI tables if probe, and 0-Byte Benchtop tables if benchtop
        /// </summary>
        /// <param name="microscope">Microscope type.</param>
        /// <param name="width">Image width.</param>
        /// <param name="height">Image height.</param>
        /// <param name="imgIn">Incoming buffer.</param>
        /// <param name="imgOut">Processed image buffer.</param>
        /// <param name="fiberType">Fiber type.</param>
		/// <param name="isSidewinder">When true, uses Sidewinder tables.</param>
		public static void EnhanceImageContrast(EVTARA.FIT.FiberChek.Microscopes.MicroscopeType microscope,
            int width, int height, byte[] imgIn, byte[] imgOut, FiberType fiberType, bool isSidewinder = false)
        {
            byte[] lookupTable;
            
            // The Sidewinder flag overrides the microscope argument, which is not consulted at all
            // when the flag is true. Otherwise only FBPi uses the probe tables, and every other
            // model gets the benchtop tables.
            if (isSidewinder)
            {
                // Each dictionary holds only Simplex and Ribbon, so any other fiber type, such as
                // BallLens, falls back to the family default.
                if (!ContrastLUT.SidewinderSupportedFibers.TryGetValue(fiberType, out lookupTable))
                    lookupTable = ContrastLUT.SidewinderDefaultLUT;
            }
            else if (microscope == EVTARA.FIT.FiberChek.Microscopes.MicroscopeType.FBPi)
            {
                if (!ContrastLUT.ProbeSupportedFibers.TryGetValue(fiberType, out lookupTable))
                    lookupTable = ContrastLUT.ProbeDefaultLUT;
            }
            else // STURGEON is Benchtop
            {
                if (!ContrastLUT.BenchtopSupportedFibers.TryGetValue(fiberType, out lookupTable))
                    lookupTable = ContrastLUT.BenchtopDefaultLUT;
            }

            // Width and height are cast to uint, so a negative value wraps to a large number.
            // imgIn and imgOut are passed on as given, with no size check here.
            CLibEvaluationAPI.EnhanceImageContrast((uint)width, (uint)height, lookupTable, imgIn, imgOut);
        }

        /// <summary>
        /// The static constructor runs once, before any member is first accessed. All six tables
        /// are therefore built on the first EnhanceImageContrast call, and every later call shares
        /// the same array instances.
        /// </summary>
        internal class ContrastLUT
        {
            /// <summary>
            /// Supported fiber types for Probe microscopes.
            /// </summary>
            public static Dictionary<FiberType, byte[]> ProbeSupportedFibers;
            /// <summary>
            /// Probe default LUT.
            /// </summary>
            public static byte[] ProbeDefaultLUT;

            /// <summary>
            /// Supported fiber types for Benchtop microscopes.
            /// </summary>
            public static Dictionary<FiberType, byte[]> BenchtopSupportedFibers;
            /// <summary>
            /// Benchtop default LUT.
            /// </summary>
            public static byte[] BenchtopDefaultLUT;

            /// <summary>
            /// Supported fiber types for Sidewinder microscopes.
            /// </summary>
            public static Dictionary<FiberType, byte[]> SidewinderSupportedFibers;
            /// <summary>
            /// Sidewinder default LUT.
            /// </summary>
            public static byte[] SidewinderDefaultLUT;

            /// <summary>
            /// Each default is the same array instance as one dictionary entry: Simplex for probe
            /// and benchtop, and Ribbon for Sidewinder, whose two entries are built from identical
            /// arguments.
            /// </summary>
            static ContrastLUT()
            {
                ProbeSupportedFibers = new Dictionary<FiberType, byte[]>();
                ProbeSupportedFibers[FiberType.Simplex] = _ComputeLUT(80, 200, 0.6f);
                // Because HighMid is 255, region 3 of _ComputeLUT is empty. Inputs 0 to 170 are
                // squeezed into 0 to 68, and inputs 171 to 255 are spread over 70 to 255.
                ProbeSupportedFibers[FiberType.Ribbon] = _ComputeLUT(170, 255, 0.6f);
                ProbeDefaultLUT = ProbeSupportedFibers[FiberType.Simplex];

                BenchtopSupportedFibers = new Dictionary<FiberType, byte[]>();
                BenchtopSupportedFibers[FiberType.Simplex] = _ComputeLUT(40, 220, 0.6f);
                BenchtopSupportedFibers[FiberType.Ribbon] = _ComputeLUT(40, 200, 0.8f);
                BenchtopDefaultLUT = BenchtopSupportedFibers[FiberType.Simplex];

                SidewinderSupportedFibers = new Dictionary<FiberType, byte[]>();
                SidewinderSupportedFibers[FiberType.Simplex] = _ComputeLUT(100, 220, 0.8f);
                SidewinderSupportedFibers[FiberType.Ribbon] = _ComputeLUT(100, 220, 0.8f);
                SidewinderDefaultLUT = SidewinderSupportedFibers[FiberType.Ribbon];
            }

            /// <summary>
            /// Builds a three-segment piecewise-linear map. Inputs 0..LowMid are compressed with
            /// slope 1-ExpFactor onto 0..xLow, inputs up to HighMid are stretched from xLow to
            /// xHigh, and the rest run from xHigh to 255. An ExpFactor of 0 gives the identity map.
            /// An ExpFactor of 1 sends everything up to LowMid to 0 and everything above HighMid to
            /// 255. Indexing requires 0 &lt;= LowMid &lt; HighMid &lt;= 255.
            /// </summary>
            private static byte[] _ComputeLUT(int LowMid, int HighMid, float ExpFactor)
            {
                byte[] lut = new byte[256];

                if (ExpFactor < 0.0)
                    ExpFactor = 0;

                if (ExpFactor > 1.0)
                    ExpFactor = 1;

                // Ensure that low x-y does not go negative and high x-y does not exceed 255 with 
                // expansion factor.
                int xLow = (int)Math.Round((1.0 - ExpFactor) * LowMid);
                // Worked example for (80, 200, 0.6): xLow = round(0.4 × 80) = 32 and xHigh =
                // round(0.6 × 55 + 200) = 233, so input 80 maps to 32 and input 200 maps to 233.
                int xHigh = (int)Math.Round((ExpFactor * (255 - HighMid)) + HighMid);

                /// Region 1
                float rate = (float)(1.0 - ExpFactor);
                for (Int32 nZ = 0; nZ <= LowMid; nZ++)
                {
                    // In the example the slope is 0.4, so input 50 gives 20 and input 80 gives 32.
                    Int32 nVal = (Int32)Math.Round((double)(rate * nZ)); //y=mx+b
                    // Clamping before the byte cast keeps out-of-range values from wrapping
                    // around.
                    lut[nZ] = (byte)Math.Min(Math.Max(0, nVal), 255);
                }

                /// Region 2
                rate = (float)(xHigh - xLow) / (float)(HighMid - LowMid);
                // In the example the slope is (233 - 32) / (200 - 80) = 1.675, so input 200 gives
                // 32 + 201 = 233, which is exactly where region 3 starts.
                for (Int32 nZ = LowMid + 1; nZ <= HighMid; nZ++)
                {
                    Int32 nVal = xLow + (Int32)Math.Round((double)(rate * (nZ - LowMid))); //y=mx+b
                    lut[nZ] = (byte)Math.Min(Math.Max(0, nVal), 255);
                }

                /// Region 3
                rate = (255f - xHigh) / (255f - HighMid);
                // In the example the slope is (255 - 233) / 55 = 0.4, so input 255 gives 233 + 22
                // = 255. When HighMid is 255 the slope is 0/0, but this loop then runs no
                // iterations.
                for (Int32 nZ = HighMid + 1; nZ <= 255; nZ++)
                {
                    Int32 nVal = xHigh + (Int32)Math.Round((double)(rate * (nZ - HighMid))); //y=mx+b
                    lut[nZ] = (byte)Math.Min(Math.Max(0, nVal), 255);
                }
                return lut;
            }
        }

        /// <summary>
        /// Maps the eight listed fiber types one to one; any other FiberType value returns SIMPLEX.
        /// </summary>
        public static FiberKind ConvertFiberTypeToFiberKind( FiberType fiberType )
        {
            FiberKind ret = FiberKind.SIMPLEX;
            switch ( fiberType )
            {
                case FiberType.BallLens:
                    ret = FiberKind.BALLLENS;
                    break;
                case FiberType.Custom:
                    ret = FiberKind.CUSTOM;
                    break;
                case FiberType.E2000:
                    ret = FiberKind.E2000;
                    break;
                case FiberType.FlatLens:
                    ret = FiberKind.FLATLENS;
                    break;
                case FiberType.Jewel:
                    ret = FiberKind.JEWEL;
                    break;
                case FiberType.Ribbon:
                    ret = FiberKind.RIBBON;
                    break;
                case FiberType.SFP:
                    ret = FiberKind.SFP;
                    break;
                case FiberType.Simplex:
                    ret = FiberKind.SIMPLEX;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Treats supportedFibers as a bit mask of FiberKind values. It adds one FiberType for each
        /// kind whose bits are all set, in the order Enum.GetValues returns them.
        /// </summary>
        public static List<FiberType> ConvertSupportedFibersToFiberTypes( int supportedFibers )
        {
            List<FiberType> types = new List<FiberType>();
            foreach ( object o in Enum.GetValues( typeof( FiberKind ) ) )
            {
                // UNDEFINED never contributes an entry. The mask test requires every bit of the
                // kind, so a kind whose value is 0 would pass for any mask.
                if ( (FiberKind)o != FiberKind.UNDEFINED )
                {
                    int kind = (int)o;
                    if ( ( supportedFibers & kind ) == kind )
                    {
                        // FiberKind members not named in the switch stay Simplex, so Simplex can
                        // appear in the list more than once.
                        FiberType type = FiberType.Simplex;
                        switch ( (FiberKind)o )
                        {
                            case FiberKind.BALLLENS:
                                type = FiberType.BallLens;
                                break;
                            case FiberKind.CUSTOM:
                                type = FiberType.Custom;
                                break;
                            case FiberKind.E2000:
                                type = FiberType.E2000;
                                break;
                            case FiberKind.FLATLENS:
                                type = FiberType.FlatLens;
                                break;
                            case FiberKind.JEWEL:
                                type = FiberType.Jewel;
                                break;
                            case FiberKind.RIBBON:
                                type = FiberType.Ribbon;
                                break;
                            case FiberKind.SFP:
                                type = FiberType.SFP;
                                break;
                            case FiberKind.SIMPLEX:
                                type = FiberType.Simplex;
                                break;
                        }
                        types.Add( type );
                    }
                }
            }
            return types;
        }
    }
 }
