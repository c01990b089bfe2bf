// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }
}
