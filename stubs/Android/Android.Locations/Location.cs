// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Altitude { get; set; }

        public float Accuracy { get; set; }

        public long Time { get; set; }
    }
}
