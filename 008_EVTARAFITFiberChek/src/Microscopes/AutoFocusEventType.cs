namespace EVTARA.FIT.FiberChek.Microscopes
{
    /// <summary>
    /// Describes different auto focus events that can happen throughout the life of the 
    /// auto focus cycle event.  Currently needs the manual focus step event so the live
    /// image and focus bar can update
    /// </summary>
    public enum AutoFocusEventType
    {
        AutoFocusStarted,
        AutoFocusFinished,
        ManualFocusStep,    // need manual focus step event
    }
}
