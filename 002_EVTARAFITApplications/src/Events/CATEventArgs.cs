using System;

namespace EVTARA.FIT.Applications.Events
{
    /// <summary>
    /// EventArgs for a raised IRaisableEvent
    /// </summary>
    public class CATEventArgs
    {
        public CATEventArgs()
        {
        }

        public CATEventArgs( object source )
        {
            Source = source;
        }

        /// <summary>
        /// Sets true if any event handlers called RegisterHandled() on this EventArgs instance. Raising
        /// code may choose to honor this value to handle events early in cases where low-level event
        /// handling mechanisms bubble or cascade events
        /// </summary>
        public bool Handled
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the object that raised the event if supported by the raising code, null otherwise
        /// </summary>
        public object Source
        {
            get;
            protected set;
        }
    }

    /// <summary>
    /// EventArgs for a raised IRaisableEvent that supports a single typed payload
    /// </summary>
    public class CATEventArgs<T> : CATEventArgs
    {
        public CATEventArgs()
        {
        }

        public CATEventArgs( T arg )
            : this( null, arg )
        {
        }

        public CATEventArgs( object source, T arg )
        {
            Source = source;
            Arg = arg;
            OriginalArg = arg;
        }

        /// <summary>
        /// Returns the typed payload supplied with this event
        /// </summary>
        public T Arg
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the value initially supplied to this EventArgs instance.
        /// </summary>
        public T OriginalArg
        {
            get;
            protected set;
        }

    }
}
