/*
 * Every method here has an empty body, so calls, including those passing messages or a delegate,
 * have no effect; Device and MsgStream only store what callers assign.
 */
using System;



namespace EVTARA.FIT.SmartClassFiber
{
    public class SmartFiberDiag
    {
        public void WriteOutput(string message)
        {
        }

        public void WriteOutgoingOutput(string message)
        {
        }
        public void Show()
        {
        }

        public void Hide()
        {
        }

        /// <summary>
        /// Only this class can set it, and no member here does, so it always reads false.
        /// </summary>
        public bool IsLoaded { get; private set; }

        public void BeginInvoke(Delegate del, params object[] args)
        {
        }

        public void Dispose()
        {
        }

        public SCFDeviceHostBase Device { get; set; }

        public SCFBinaryMsgStream MsgStream { get; set; }

        internal void UpdateTitle()
        {
        }
    }
}
