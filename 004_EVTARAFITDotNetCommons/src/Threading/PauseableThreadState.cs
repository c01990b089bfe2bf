/*
 * States of a pauseable thread: not started, running, paused, terminating and terminated.
 */
#region Using


#endregion

namespace EVTARA.FIT.DotNetCommons.Threading
{
    public enum PauseableThreadState
    {
        NotStarted,
        Running,
        Paused,
        Terminated,
        Terminating
    }
}
