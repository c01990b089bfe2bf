// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System.Collections.Generic;
using System.Linq;

namespace Android.Locations
{
    /// <summary>
    /// The location providers (gps, network, passive; all enabled) and their listeners. A fix comes in with
    /// SetTestProviderLocation (as on a device with mock locations): it becomes the provider's last known
    /// location and goes to the listeners of that provider.
    /// </summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        public const string PassiveProvider = "passive";

        internal static readonly LocationManager Service = new LocationManager();

        private readonly object _lock = new object();
        private readonly Dictionary<string, bool> _enabled = new Dictionary<string, bool>
        {
            { GpsProvider, true }, { NetworkProvider, true }, { PassiveProvider, true }
        };
        private readonly Dictionary<string, Location> _lastKnown = new Dictionary<string, Location>();
        private readonly List<KeyValuePair<string, ILocationListener>> _listeners = new List<KeyValuePair<string, ILocationListener>>();

        public IList<string> GetProviders(bool enabledOnly)
        {
            lock (_lock)
                return _enabled.Where(p => p.Value || !enabledOnly).Select(p => p.Key).ToList();
        }

        /// <summary>GPS when fine accuracy is asked and it is on, else the first provider on, passive last.</summary>
        public string GetBestProvider(Criteria criteria, bool enabledOnly)
        {
            var providers = GetProviders(enabledOnly);
            if (criteria.Accuracy == Accuracy.Fine && providers.Contains(GpsProvider))
                return GpsProvider;
            return providers.OrderBy(p => p == PassiveProvider).FirstOrDefault();
        }

        public bool IsProviderEnabled(string provider)
        {
            lock (_lock)
                return _enabled.ContainsKey(provider) && _enabled[provider];
        }

        public Location GetLastKnownLocation(string provider)
        {
            Location location;
            lock (_lock)
                return provider != null && _lastKnown.TryGetValue(provider, out location) ? location : null;
        }

        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            lock (_lock)
                _listeners.Add(new KeyValuePair<string, ILocationListener>(provider, listener));
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (_lock)
                _listeners.RemoveAll(l => l.Value == listener);
        }

        public void SetTestProviderLocation(string provider, Location location)
        {
            List<ILocationListener> listeners;
            lock (_lock)
            {
                _lastKnown[provider] = location;
                listeners = _listeners.Where(l => l.Key == provider || l.Key == PassiveProvider).Select(l => l.Value).ToList();
            }
            foreach (var listener in listeners)
                listener.OnLocationChanged(location);
        }
    }
}
