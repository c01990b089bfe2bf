// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.Widget
{
    /// <summary>A layout with a drawer that opens and closes.</summary>
    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context) : base(context)
        {
        }

        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool IsDrawerOpen(int gravity)
        {
            return _open;
        }

        private bool _open;

        public void OpenDrawer(int gravity)
        {
            _open = true;
        }

        public void CloseDrawer(int gravity)
        {
            _open = false;
        }
    }
}
