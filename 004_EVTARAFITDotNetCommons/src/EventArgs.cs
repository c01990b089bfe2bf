using System;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Event data carrying one item.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T item)
        {
            Item = item;
        }

        public T Item { get; private set; }
    }
}
