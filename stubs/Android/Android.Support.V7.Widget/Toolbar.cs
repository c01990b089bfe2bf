// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.Widget
{
    /// <summary>An app bar: keeps its title; a tap on it (its navigation button) raises NavigationClick.</summary>
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }

        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<NavigationClickEventArgs> NavigationClick;

        public string Title { get; set; }

        public override bool PerformClick()
        {
            if (!Enabled || NavigationClick == null)
                return false;
            NavigationClick(this, new NavigationClickEventArgs());
            return true;
        }

        public class NavigationClickEventArgs : EventArgs
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public int Gravity { get; set; }
        }
    }
}
