/*
 * Stores one value per MicroscopeType in an array, using the enum value as the index.
 */
using System;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Profiles
{
    /// <summary>
    /// One value per microscope type (a profile's activation, association or sort index).
    /// </summary>
    public class MicroscopeTypeIndexer<V> : IIndexer<MicroscopeType, V>
    {
        /// <summary>
        /// Indexing works only if the enum's members are numbered 0 to Count-1.
        /// </summary>
        internal static readonly int Count = Enum.GetValues(typeof(MicroscopeType)).Length;

        private V[] _values = new V[Count];

        public V this[MicroscopeType index]
        {
            get { return _values[(int)index]; }
            set { _values[(int)index] = value; }
        }

        internal void CopyFrom(MicroscopeTypeIndexer<V> other)
        {
            // Copies the values, so the two indexers do not share an array.
            Array.Copy(other._values, _values, Count);
        }
    }
}
