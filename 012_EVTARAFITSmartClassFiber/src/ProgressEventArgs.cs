using System;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Progress of a transfer from the device: Current of Target.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int current, int target)
        {
            Current = current;
            Target = target;
        }

        public int Current { get; private set; }
        public int Target { get; private set; }
    }
}
