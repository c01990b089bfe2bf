// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Support.Percent
{
    public class PercentRelativeLayout : ViewGroup
    {
        public PercentRelativeLayout(Context context) : base(context)
        {
        }

        public PercentRelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
