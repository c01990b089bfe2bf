/*
 * Compares strings by exact, case-sensitive value using ==, so two nulls count as equal. A null
 * string gets hash code zero.
 */
using System;
using System.Collections.Generic;

using log4net;

namespace EVTARA.FIT.Logging
{
    [Serializable]
    internal class StringComparer : System.Collections.Generic.EqualityComparer<string>
    {
        public StringComparer()
        {
        }

        public override bool Equals(string x, string y)
        {
            return x == y;
        }

        public override int GetHashCode(string obj)
        {
            if (obj != null)
                return obj.GetHashCode();
            return 0;
        }
    }
}
