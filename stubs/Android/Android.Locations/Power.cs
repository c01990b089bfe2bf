// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Locations
{
    public enum Power
    {
        NoRequirement = 0,
        Low = 1,
        Medium = 2,
        High = 3
    }
}
