using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// used to restrict users from modifying arrays
    /// </summary>
    public interface IReadOnlyArray<T> : IEnumerable<T>
    {
        int Length { get; }

        T this[int index] { get; }

        bool IsFixedLength { get; }
    }
}
