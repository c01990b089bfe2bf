using System;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Event data through which a handler answers a query: it reads and replaces <see cref="Value"/>.
    /// </summary>
    public class QueryEventArgs<T> : EventArgs
    {
        public QueryEventArgs()
        {
        }

        public QueryEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
