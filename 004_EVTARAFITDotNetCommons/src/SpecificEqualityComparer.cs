using System;
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Compares objects for equality by value, numbers by their numeric value whatever their type
    /// (e.g. 1 (int) equals 1L and 1.0).
    /// </summary>
    public class SpecificEqualityComparer : IEqualityComparer<object>
    {
        private static readonly SpecificEqualityComparer _instance = new SpecificEqualityComparer();

        public static SpecificEqualityComparer Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// True if the type is one of the numeric primitive types (integers, floating point, decimal).
        /// </summary>
        public static bool IsNumberType(Type type)
        {
            var code = Type.GetTypeCode(type);
            return code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }

        public new bool Equals(object x, object y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            if (IsNumberType(x.GetType()) && IsNumberType(y.GetType()))
                return Convert.ToDouble(x) == Convert.ToDouble(y);
            return x.Equals(y);
        }

        public int GetHashCode(object obj)
        {
            if (obj == null)
                return 0;
            return IsNumberType(obj.GetType()) ? Convert.ToDouble(obj).GetHashCode() : obj.GetHashCode();
        }
    }
}
