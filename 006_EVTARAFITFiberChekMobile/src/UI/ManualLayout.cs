using Android.Content;
using Android.Util;
using Android.Views;

namespace EVTARA.FIT.FiberChek.Mobile.UI
{
    /// <summary>
    /// A layout that leaves its children where their owner puts them (DroidUtils.SetFrame) and clips them to itself.
    /// </summary>
    public class ManualLayout : ViewGroup
    {
        public ManualLayout(Context context)
            : base(context)
        {
        }

        public ManualLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }
    }
}
