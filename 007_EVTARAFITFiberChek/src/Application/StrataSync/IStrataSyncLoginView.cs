/*
 * A view that runs an interactive login and returns its LoginResult.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public interface IStrataSyncLoginView
    {
        LoginResult DoLogin();
    }
}
