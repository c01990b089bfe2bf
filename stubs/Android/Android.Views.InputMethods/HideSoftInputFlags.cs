// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0,
    }
}
