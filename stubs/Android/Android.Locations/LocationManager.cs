// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System.Collections.Generic;
using Android.OS;

namespace Android.Locations
{
    /// <summary>The host has no location provider: none is enabled, none is best, no location is known.</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        public const string PassiveProvider = "passive";

        internal static readonly LocationManager Instance = new LocationManager();

        public string GetBestProvider(Criteria criteria, bool enabledOnly)
        {
            return null;
        }

        public IList<string> GetProviders(bool enabledOnly)
        {
            return new List<string>();
        }

        public bool IsProviderEnabled(string provider)
        {
            return false;
        }

        public Location GetLastKnownLocation(string provider)
        {
            return null;
        }

        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            throw new Java.Lang.IllegalArgumentException("provider doesn't exist: " + provider);
        }

        public void RemoveUpdates(ILocationListener listener)
        {
        }
    }
}
