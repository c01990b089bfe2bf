// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Text
{
    public interface IInputFilter : Android.Runtime.IJavaObject
    {
        Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
    }
}
