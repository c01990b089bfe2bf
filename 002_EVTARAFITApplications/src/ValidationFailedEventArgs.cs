using System;

namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// Tells which input failed validation and why.
    /// </summary>
    public class ValidationFailedEventArgs : EventArgs
    {
        public ValidationFailedEventArgs(string propertyPath, string message)
        {
            PropertyPath = propertyPath;
            Message = message;
        }

        public string PropertyPath { get; private set; }

        public string Message { get; private set; }
    }
}
