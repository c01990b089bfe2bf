namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// The application running on the handset ("APP" command).
    /// </summary>
    public enum AppState
    {
        OPM = 0,
        PCM,
        NONE
    }
}
