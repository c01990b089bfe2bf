/*
 * Interface for one settable Item plus an ItemChanged event.
 */
using System;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    public interface IWrapper<T>
    {
		event EventHandler ItemChanged;
        T Item { get; set; }
    }    
}
