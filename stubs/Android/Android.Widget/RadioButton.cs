// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using Android.Content;
using Android.Util;

namespace Android.Widget
{
    /// <summary>A radio button: a tap checks it (it does not uncheck itself).</summary>
    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }

        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override void Toggle()
        {
            Checked = true;
        }
    }
}
