using System;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Carries an exception thrown on a worker thread; a handler sets <see cref="Handled"/> to keep it from being rethrown.
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }

        public bool Handled { get; set; }
    }
}
