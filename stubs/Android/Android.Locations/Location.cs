// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Locations
{
    /// <summary>A fix: where, how high, how accurate (metres) and when (milliseconds since 1970, UTC).</summary>
    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; private set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Altitude { get; set; }

        public float Accuracy { get; set; }

        public long Time { get; set; }
    }
}
