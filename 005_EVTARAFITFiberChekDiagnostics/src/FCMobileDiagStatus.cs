/*
 * Lists four states; Gathering is 0, so an unset value reads as Gathering.
 */
namespace EVTARA.FIT.FiberChek.Diagnostics
{
    public enum FCMobileDiagStatus
    {
        Gathering,
        Zipping,
        Finished,
        Cancelled
    }
}
