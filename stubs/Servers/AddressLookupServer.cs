// Stand-in for the address look-up (reverse geocoding) service that the app's AddressInfoAPI calls:
// GET /maps/api/geocode/json?latlng=LAT,LNG answers the addresses found there from a small table.
namespace EVTARA.FIT.Stubs.Servers
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Answers {"results":[{"formatted_address":..}],"status":"OK"} for a point within about 1 km of a
    /// place in its table, {"results":[],"status":"ZERO_RESULTS"} elsewhere, and INVALID_REQUEST (400)
    /// for a latlng that isn't two numbers.
    /// </summary>
    public class AddressLookupServer : HttpStandInServer
    {
        private const double MaxDistanceDegrees = 0.01;

        public static readonly Tuple<double, double, string>[] Places =
        {
            Tuple.Create(37.3861, -122.0839, "100 Castro St, Mountain View, CA 94041, USA"),
            Tuple.Create(48.8584, 2.2945, "5 Avenue Anatole France, 75007 Paris, France"),
            Tuple.Create(51.5007, -0.1246, "Westminster, London SW1A 0AA, UK"),
            Tuple.Create(39.9042, 116.4074, "Dongcheng, Beijing, China 100010"),
        };

        public AddressLookupServer(int port)
            : base(port)
        {
        }

        protected override void Handle(HttpListenerContext context)
        {
            if (context.Request.Url.AbsolutePath != "/maps/api/geocode/json")
            {
                Reply(context, HttpStatusCode.NotFound, new JObject { { "results", new JArray() }, { "status", "NOT_FOUND" } });
                return;
            }
            var latLng = (context.Request.QueryString["latlng"] ?? "").Split(',');
            double lat, lng;
            if (latLng.Length != 2
                || !double.TryParse(latLng[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                || !double.TryParse(latLng[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lng))
            {
                Reply(context, HttpStatusCode.BadRequest, new JObject
                {
                    { "results", new JArray() }, { "status", "INVALID_REQUEST" }, { "error_message", "latlng must be LATITUDE,LONGITUDE" }
                });
                return;
            }
            var found = Places
                .Where(p => Math.Abs(p.Item1 - lat) <= MaxDistanceDegrees && Math.Abs(p.Item2 - lng) <= MaxDistanceDegrees)
                .Select(p => new JObject { { "formatted_address", p.Item3 } });
            var results = new JArray(found);
            Reply(context, HttpStatusCode.OK, new JObject { { "results", results }, { "status", results.Count > 0 ? "OK" : "ZERO_RESULTS" } });
        }
    }
}
