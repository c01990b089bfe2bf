/*
 * Outcomes of the manager's sync calls. Unknown comes first, so it is the value zero and the
 * default.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public enum SyncResult2
    {
        Unknown,
        Success,
        NeedsLogin,
        UserCancelled,
        Error_NoInternet,
        Error_LostConnection,
        Error_ServerError,
        Error_Other
    }
}
