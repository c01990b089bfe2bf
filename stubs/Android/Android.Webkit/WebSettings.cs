// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }

        public bool BuiltInZoomControls { get; set; }

        /// <summary>
        /// Defaults to false in this stub, unlike Android, where it defaults to true.
        /// </summary>
        public bool DisplayZoomControls { get; set; }

        public bool UseWideViewPort { get; set; }
    }
}
