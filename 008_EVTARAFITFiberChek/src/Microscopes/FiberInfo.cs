/*
 * A fiber description made of a type and two diameters, compared by value. The equality operators,
 * both Equals overloads and AreEqual all lead to the same field-by-field check, and two nulls
 * count as equal. The hash code comes from the formatted text, so objects that compare equal also
 * hash alike.
 */
using System;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    // Immutable class
    public class FiberInfo: IEquatable<FiberInfo>
    {
        /// <summary>
        /// Shared Simplex value with cladding diameter 125 and core diameter 9.
        /// </summary>
        public static readonly FiberInfo Simplex = new FiberInfo(EVTARA.FIT.FiberChek.FiberType.Simplex, 125, 9);

        public FiberInfo(EVTARA.FIT.FiberChek.FiberType fiberType, double claddingDiameter, double coreDiameter)
        {
            this.FiberType = fiberType;
            this.CladdingDiameter = claddingDiameter;
            this.CoreDiameter = coreDiameter;
        }

        public EVTARA.FIT.FiberChek.FiberType FiberType { get; private set; }
        public double CladdingDiameter { get; private set; }
        public double CoreDiameter { get; private set; }


        public bool Equals(FiberInfo other)
        {
            return FiberInfo.AreEqual(this, other);
        }

        public static bool AreEqual(FiberInfo f1, FiberInfo f2)
        {
            // The casts to object make these plain reference checks; comparing with == on
            // FiberInfo would call the overloaded operator, which calls this method again without
            // end.
            bool f1isnull = (object)f1 == null, f2isnull = (object)f2 == null;

            if (f1isnull && f2isnull)
                return true;
            else if (f1isnull != f2isnull)
                return false;

            return (f1.FiberType == f2.FiberType && f1.CladdingDiameter == f2.CladdingDiameter && f1.CoreDiameter == f2.CoreDiameter);
        }

        public override int GetHashCode()
        {
            // Equal objects format to the same text, so their hashes match. With the one-decimal
            // format, 125 and 125.04 both give "125.0" and share a hash while still being unequal.
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0} {1:f1} {2:f1}", TranslationTables.Lookup(FiberType), CladdingDiameter, CoreDiameter);
        }

        public override bool Equals(Object obj)
        {
            // A null or non-FiberInfo argument fails the type test and returns false.
            return obj is FiberInfo ? ((FiberInfo)obj).Equals(this) : false;
        }

        public static bool operator ==(FiberInfo f1, FiberInfo f2)
        {
            return FiberInfo.AreEqual(f1, f2);
        }

        public static bool operator !=(FiberInfo f1, FiberInfo f2)
        {
            return !FiberInfo.AreEqual(f1, f2);
        }
    }
}
