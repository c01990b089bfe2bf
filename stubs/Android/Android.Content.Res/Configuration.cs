// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Content.Res
{
    /// <summary>The host's screen configuration: its display (Android.Views.Display) as it stands.</summary>
    public class Configuration : Java.Lang.Object
    {
        /// <summary>
        /// Follows the display live, unlike Android's stored value; a square display gives
        /// Portrait.
        /// </summary>
        public Orientation Orientation { get { return Android.Views.Display.Width > Android.Views.Display.Height ? Orientation.Landscape : Orientation.Portrait; } }
    }
}
