namespace EVTARA.FIT.FiberChek.Mobile
{
    /// <summary>
    /// The main screen's tabs; the tab bar's index is the value less one.
    /// </summary>
    public enum TabType
    {
        None,
        Microscope,
        OPM,
        Import
    }
}
