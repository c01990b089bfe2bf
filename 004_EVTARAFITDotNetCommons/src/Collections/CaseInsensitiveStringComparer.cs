/*
 * Equality comparer for string keys in dictionaries and sets: strings that differ only in letter
 * case are equal, compared ordinally rather than by culture.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// Compares strings ordinally, ignoring case.
    /// </summary>
    public class CaseInsensitiveStringComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            return string.Equals(x, y, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(string obj)
        {
            // Null hashes to 0, which fits Equals treating two nulls as equal.
            return obj == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(obj);
        }
    }
}
