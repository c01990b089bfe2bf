namespace EVTARA.FIT.FiberChek.Application
{
    /// <summary>
    /// Ways of resolving a name conflict.
    /// </summary>
    public enum NameConflictResolution
    {
        Replace = 0,
        Skip = 1,
        Rename = 2,
        CancelAll = 3
    }
}
