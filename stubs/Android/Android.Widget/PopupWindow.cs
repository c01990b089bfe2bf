// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Widget
{
    /// <summary>A window over the screen that holds a view; shown beside an anchor view.</summary>
    public class PopupWindow : Java.Lang.Object
    {
        public PopupWindow(View contentView, int width, int height)
        {
            ContentView = contentView;
        }

        public View ContentView { get; private set; }

        public bool OutsideTouchable { get; set; }

        public bool Focusable { get; set; }

        public float Elevation { get; set; }

        public bool IsShowing { get; private set; }

        public void SetBackgroundDrawable(Drawable background)
        {
            ContentView.Background = background;
        }

        public void ShowAsDropDown(View anchor, int xoff, int yoff)
        {
            IsShowing = true;
        }

        public void ShowAsDropDown(View anchor, int xoff, int yoff, GravityFlags gravity)
        {
            ShowAsDropDown(anchor, xoff, yoff);
        }
    }
}
