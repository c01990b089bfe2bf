// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Views
{
    /// <summary>The window manager the Context hands out: one display.</summary>
    internal class WindowManager : Java.Lang.Object, IWindowManager
    {
        private readonly Display _display = new Display();

        public Display DefaultDisplay { get { return _display; } }
    }
}
