using System;
using EVTARA.FIT.SST;
using Newtonsoft.Json.Linq;

namespace EVTARA.FIT.Analytics
{
    public partial class ActivityMonitor
    {
        /// <summary>
        /// Reads the Destination setting from the JSON settings file at the config URL; null when it has none or can't be read.
        /// </summary>
        private static Uri GetEndpoint(Uri configUrl)
        {
            string text = HttpRequestManager.GetString(configUrl, 5000);
            if (text == null)
                return null;

            try
            {
                var map = new JSONPropertyMap(JObject.Parse(text));
                return map.CanGetString("Destination") ? new Uri(map.GetString("Destination")) : null;
            }
            catch (Exception e)
            {
                Logger.Warn(string.Format("Invalid analytics config from \"{0}\"", configUrl), e);
                return null;
            }
        }
    }
}
