using System;
using System.Net.Http;

namespace EVTARA.FIT.Analytics
{
    public partial class HttpRequestManager
    {
        /// <summary>
        /// Returns the body of the page at the URL, or null when it can't be fetched within the timeout.
        /// </summary>
        public static string GetString(Uri url, int timeoutMS)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromMilliseconds(timeoutMS);
                    return client.GetStringAsync(url).Result;
                }
            }
            catch (Exception e)
            {
                Logger.Trace("No response from {0}: {1}", url, e.GetBaseException().Message);
                return null;
            }
        }

        private static bool CheckUrlConnection(Uri url, int urlTimeout)
        {
            return GetString(url, urlTimeout) != null;
        }
    }
}
