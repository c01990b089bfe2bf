/*
 * Holds one Analytics hit: a destination URI, a creation time, an internal-machine flag and a
 * dictionary of protocol parameters. It also turns the hit into a JSON string and back through a
 * property map. ToPersistentString writes four keys, with the parameters nested under their own
 * map, and FromPersistentString reads the same keys back, so a saved hit can be rebuilt later.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace EVTARA.FIT.Analytics
{
    /// <summary>
    /// Encapsulates the parameters for transmission to the Analytics server.
    /// </summary>
    /// <remarks>
    /// For details of the Analytics Measurement Protocol see
    /// https://developers.google.com/analytics/devguides/collection/protocol/v1/parameters
    /// </remarks>
    public class ActivityInfo
    {
        public ActivityInfo()
        {
            this.Endpoint = new Uri("http://www.google-analytics.com/collect");
            this.Parameters = new Dictionary<string, string>();
            // Converting to UTC sets the Kind to Utc, and ToBinary keeps that Kind, so a
            // round-tripped Timestamp comes back as the same UTC instant.
            this.Timestamp = DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// The send destination.
        /// </summary>
        public Uri Endpoint
        {
            get;
            set;
        }

        /// <summary>
        /// The message key/value pairs.
        /// </summary>
        public IDictionary<string, string> Parameters
        {
            get;
            private set;
        }

        public void SetParam(string parameter, string value)
        {
            // The indexer replaces any earlier value for the same key instead of throwing, so the
            // last call for a parameter wins.
            Parameters[parameter] = value;
        }

        /// <summary>
        /// Creation timestamp.
        /// </summary>
        public DateTime Timestamp
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates if the host computer is an internal machine.
        /// </summary>
        public bool IsInternalMachine
        {
            get;
            set;
        }

        public string ToPersistentString()
        {
            var map = new EVTARA.FIT.SST.PropertyMap();
            // Endpoint is read without a null check, so it must be set when this runs.
            map.SetString("Endpoint", Endpoint.OriginalString);
            map.SetLong("Timestamp", Timestamp.ToBinary());
            map.SetBool("IsInternalMachine", IsInternalMachine);
            var pmParams = map.SetNewPropertyMap("Parameters");
            foreach (var iter in Parameters)
            {
                pmParams.SetString(iter.Key, iter.Value);
            }

            var sb = new StringBuilder();
            EVTARA.FIT.SST.SSTUtils.WriteJSON(map, sb, false);

            return sb.ToString();
        }

        public static ActivityInfo FromPersistentString(string value)
        {
            var info = new ActivityInfo();
            var map = new EVTARA.FIT.SST.PropertyMap();
            EVTARA.FIT.SST.SSTUtils.ReadJSONString(value, map);
            // A blank or missing stored endpoint leaves the constructor's default in place, while
            // a non-blank text that is not a valid absolute URI makes the Uri constructor throw.
            if (!string.IsNullOrWhiteSpace(map.GetString("Endpoint")))
            {
                info.Endpoint = new Uri(map.GetString("Endpoint"));
            }
            // ToPersistentString stored the value from ToBinary, so FromBinary restores both the
            // instant and its Kind.
            info.Timestamp = DateTime.FromBinary(map.GetLong("Timestamp"));
            info.IsInternalMachine = map.GetBool("IsInternalMachine");
            var pmParams = map.GetPropertyMap("Parameters");
            if (pmParams != null)
            {
                foreach (var iter in pmParams)
                {
                    // Only string-typed entries are restored, and entries of any other type in the
                    // nested map are dropped.
                    if (iter.Type == EVTARA.FIT.SST.SSTType.String)
                        info.SetParam(iter.Name, iter.Value as string);
                }
            }

            return info;
        }
    }
}
