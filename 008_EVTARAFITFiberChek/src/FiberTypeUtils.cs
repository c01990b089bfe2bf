/*
 * Translates fiber types between the FiberType enum, JalneTra.FiberKindType values, display
 * strings and integer positions, using lookup tables filled once in the static constructor. Each
 * conversion is a plain dictionary or array lookup, so an unmapped value throws rather than
 * falling back to a default. The integer position order and the screen-name order are one list, so
 * position i names the same fiber in both.
 */
using System.Collections.Generic;

using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek
{
    public static class FiberTypeUtils
    {
        /// <summary>
        /// Filled as exact inverses of toWSIMap: each of the eight pairs appears once in each
        /// direction.
        /// </summary>
        private static Dictionary<JalneTra.FiberKindType, FiberType> fromWSIMap = new Dictionary<JalneTra.FiberKindType,FiberType>();
        private static Dictionary<FiberType, JalneTra.FiberKindType> toWSIMap = new Dictionary<FiberType, JalneTra.FiberKindType>();
        private static Dictionary<FiberType, string> toStringMap = new Dictionary<FiberType, string>();
        /// <summary>
        /// Two strings can parse to one type, since both "SFP" and "SFP Fiber Stub" give SFP, so
        /// this map has nine keys against eight in toStringMap.
        /// </summary>
        private static Dictionary<string, FiberType> fromStringMap = new Dictionary<string, FiberType>();
        /// <summary>
        /// Must stay in the same order as GetScreenNames; for example, position 3 is FK_BallLens
        /// here and "Ball Lens" there.
        /// </summary>
        private static JalneTra.FiberKindType[] IntToWSIArray;


        static FiberTypeUtils()
        {
            fromWSIMap[JalneTra.FiberKindType.FK_BallLens] = FiberType.BallLens;
            fromWSIMap[JalneTra.FiberKindType.FK_Custom] = FiberType.Custom;
            fromWSIMap[JalneTra.FiberKindType.FK_E2000] = FiberType.E2000;
            fromWSIMap[JalneTra.FiberKindType.FK_FlatLens] = FiberType.FlatLens;
            fromWSIMap[JalneTra.FiberKindType.FK_Jewel] = FiberType.Jewel;
            fromWSIMap[JalneTra.FiberKindType.FK_Ribbon] = FiberType.Ribbon;
            fromWSIMap[JalneTra.FiberKindType.FK_SFP] = FiberType.SFP;
            fromWSIMap[JalneTra.FiberKindType.FK_Simplex] = FiberType.Simplex;

            toWSIMap[FiberType.BallLens] = JalneTra.FiberKindType.FK_BallLens;
            toWSIMap[FiberType.Custom] = JalneTra.FiberKindType.FK_Custom;
            toWSIMap[FiberType.E2000] = JalneTra.FiberKindType.FK_E2000;
            toWSIMap[FiberType.FlatLens] = JalneTra.FiberKindType.FK_FlatLens;
            toWSIMap[FiberType.Jewel] = JalneTra.FiberKindType.FK_Jewel;
            toWSIMap[FiberType.Ribbon] = JalneTra.FiberKindType.FK_Ribbon;
            toWSIMap[FiberType.SFP] = JalneTra.FiberKindType.FK_SFP;
            toWSIMap[FiberType.Simplex] = JalneTra.FiberKindType.FK_Simplex;

            fromStringMap["Ball Lens"] = FiberType.BallLens;
            fromStringMap["Custom"] = FiberType.Custom;
            fromStringMap["E2000"] = FiberType.E2000;
            fromStringMap["Flat Lens"] = FiberType.FlatLens;
            fromStringMap["Jewel"] = FiberType.Jewel;
            fromStringMap["Ribbon"] = FiberType.Ribbon;
            fromStringMap["SFP Fiber Stub"] = FiberType.SFP;
            fromStringMap["SFP"] = FiberType.SFP;
            fromStringMap["Simplex"] = FiberType.Simplex;

            toStringMap[FiberType.BallLens] = "Ball Lens";
            toStringMap[FiberType.Custom] = "Custom";
            toStringMap[FiberType.E2000] = "E2000";
            toStringMap[FiberType.FlatLens] = "Flat Lens";
            toStringMap[FiberType.Jewel] = "Jewel";
            toStringMap[FiberType.Ribbon] = "Ribbon";
            toStringMap[FiberType.SFP] = "SFP";
            toStringMap[FiberType.Simplex] = "Simplex";

            IntToWSIArray = new JalneTra.FiberKindType[] {
                JalneTra.FiberKindType.FK_Simplex,
                JalneTra.FiberKindType.FK_Ribbon,
                JalneTra.FiberKindType.FK_Jewel,
                JalneTra.FiberKindType.FK_BallLens,
                JalneTra.FiberKindType.FK_Custom,
                JalneTra.FiberKindType.FK_E2000,
                JalneTra.FiberKindType.FK_FlatLens,
                JalneTra.FiberKindType.FK_SFP
                                             };
        }

        public static FiberType FromWSI(JalneTra.FiberKindType wsiFiberType)
        {
            return fromWSIMap[wsiFiberType];
        }

        /// <summary>
        /// Index 0 gives FK_Simplex and then Simplex, and 7 gives SFP; any value outside 0 to 7
        /// throws IndexOutOfRangeException before the dictionary is reached.
        /// </summary>
        public static FiberType FromWSI(int enumInt)
        {
            return fromWSIMap[IntToWSIArray[enumInt]];
        }

        public static JalneTra.FiberKindType ToWSI(FiberType fiberType)
        {
            return toWSIMap[fiberType];
        }

        /// <summary>
        /// Matching is exact and case-sensitive; an unknown string throws KeyNotFoundException and
        /// null throws ArgumentNullException.
        /// </summary>
        public static FiberType FromString(string fiberType)
        {
            return fromStringMap[fiberType];
        }

        /// <summary>
        /// Gives the short name, so SFP becomes "SFP" rather than the "SFP Fiber Stub" listed in
        /// the screen names, though both parse back through FromString.
        /// </summary>
        public static string ToString(FiberType fiberType)
        {
            return toStringMap[fiberType];
        }

        /// <summary>
        /// Builds a new array on each call, so a caller that edits the result does not change what
        /// later callers get.
        /// </summary>
        public static string[] GetScreenNames()
        {
            return new string[] { 
                "Simplex", "Ribbon", "Jewel", 
                "Ball Lens", "Custom", "E2000", 
                "Flat Lens", "SFP Fiber Stub" };
        }

        public static string[] AllScreenNames { get { return GetScreenNames(); } }


        /// <summary>
        /// Extension form of ToString, reading the same map.
        /// </summary>
        public static string GetName(this FiberType fiberType)
        {
            return toStringMap[fiberType];
        }
    }

}
