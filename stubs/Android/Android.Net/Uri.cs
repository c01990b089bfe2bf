// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Net
{
    /// <summary>A URI as written.</summary>
    public sealed class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return _text;
        }
    }
}
