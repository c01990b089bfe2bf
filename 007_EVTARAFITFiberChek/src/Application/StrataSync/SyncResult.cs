/*
 * Outcomes of a single sync run. Success is set to zero, and the other values count up from it in
 * the order shown, ending with Unknown.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public enum SyncResult
    {
        Success = 0,
        Success_HoldingBin,
        Error_SyncFailure,
        Error_NetworkError,
        Error_TPPBusy,
        Error_GeneralError,
        Error_OpenError,
        Error_SyncImmediateAbort,
        Error_UserAbort,
        Error_NoAccountID,
        Unknown
    }
}
