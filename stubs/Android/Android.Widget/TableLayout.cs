// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TableLayout : ViewGroup
    {
        public TableLayout(Context context) : base(context)
        {
        }

        public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetColumnShrinkable(int columnIndex, bool isShrinkable)
        {
        }
    }
}
