/*
 * Lets callers keep an access token and read the same token back later without knowing where it is
 * kept.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public interface IAccessTokenStore
    {
        string GetAccessToken();

        void PutAccessToken(string accessToken);
    }
}
