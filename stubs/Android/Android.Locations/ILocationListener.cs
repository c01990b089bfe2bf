// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Locations
{
    public interface ILocationListener : Android.Runtime.IJavaObject
    {
        void OnLocationChanged(Location location);

        void OnProviderDisabled(string provider);

        void OnProviderEnabled(string provider);

        void OnStatusChanged(string provider, Availability status, Android.OS.Bundle extras);
    }
}
