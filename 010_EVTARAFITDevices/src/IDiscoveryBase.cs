/*
 * Generic discovery contract that lists the available items of type T and raises events as items
 * arrive or are removed.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.Devices
{
    [Obsolete]
    public interface IDiscoveryBase<T>
    {
        IEnumerable<T> GetAvailableItems();

        event EventHandler<DiscoveryEventArgs<T>> ItemArrived;
        event EventHandler<DiscoveryEventArgs<T>> ItemRemoved;                
    }
}
