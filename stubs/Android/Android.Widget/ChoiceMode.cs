// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Widget
{
    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2,
    }
}
