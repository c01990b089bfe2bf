namespace EVTARA.FIT.FiberChek.Diagnostics
{
    public enum FCMobileDiagStatus
    {
        GatheringInfo,
        Zipping,
        Finished,
        Cancelled
    }
}
