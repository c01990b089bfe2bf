namespace EVTARA.FIT.FiberChek.Diagnostics
{
    using System;

    /// <summary>
    /// Progress of a diagnostic report; a listener sets Cancel to stop the gathering.
    /// </summary>
    public class FCMobileDiagEventArgs : EventArgs
    {
        public FCMobileDiagEventArgs(FCMobileDiagStatus status, double fractionCompleted)
        {
            Status = status;
            FractionCompleted = fractionCompleted;
        }

        public FCMobileDiagStatus Status { get; private set; }

        public double FractionCompleted { get; private set; }

        public bool Cancel { get; set; }
    }
}
