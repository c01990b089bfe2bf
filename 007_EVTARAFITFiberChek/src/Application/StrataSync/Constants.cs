/*
 * Holds fixed connection settings for the sync service: a base URL and client ID for each of the
 * stage and production environments, the API path prefix, and the redirect URL and state value
 * used at login.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public static class Constants
    {
        public const string BaseUrl_Stage = "https://stage.sync-service.example";
        public const string BaseUrl_Production = "https://sync-service.example";
        public const string ClientID_Stage = "YOUR_STAGE_CLIENT_ID";
        public const string ClientID_Production = "YOUR_PRODUCTION_CLIENT_ID";
        /// <summary>
        /// Begins and ends with a slash, and neither base URL ends with one, so joining a base URL
        /// and this path gives exactly one separator.
        /// </summary>
        public const string APIPath = @"/api/v1/";
        public const string LoginRedirectUrl = @"https://localhost/fiberchekmobile/sslogin";
		public const string LoginState = "YOUR_LOGIN_STATE";
    }
}
