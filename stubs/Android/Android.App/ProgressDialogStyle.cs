// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.App
{
    public enum ProgressDialogStyle
    {
        Spinner = 0,
        Horizontal = 1,
    }
}
