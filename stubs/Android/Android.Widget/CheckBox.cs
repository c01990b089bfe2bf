// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using Android.Content;
using Android.Util;

namespace Android.Widget
{
    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
