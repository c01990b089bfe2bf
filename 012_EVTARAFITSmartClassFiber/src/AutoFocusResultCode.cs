namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Result of an autofocus run as the device reports it ("AUTOFOCUS = n"): 0 when it completed, a negative code when it failed.
    /// </summary>
    public enum AutoFocusResultCode
    {
        Complete = 0,
        Success = Complete,
        MotorFail = -1,
        IlluminatorFail = -2,
        LostCamera = -3,
        UpdateQuickLimits = -4,
        AutoExpFail = -5,
        NotConnected = -6,
        NoSteps = -7,
        BacklashError = -8,
        UselessSteps = -9,
        StandardMaximum = -10
    }
}
