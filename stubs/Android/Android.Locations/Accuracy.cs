// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Locations
{
    public enum Accuracy
    {
        NoRequirement = 0,
        Fine = 1,
        Coarse = 2
    }
}
