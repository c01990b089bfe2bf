using Android.Content;
using Android.Util;
using Android.Widget;

namespace EVTARA.FIT.FiberChek.Mobile.UI
{
    /// <summary>
    /// An image view shown zoomed by ZoomFactor and panned by PanX/PanY; Reset shows the whole image again.
    /// </summary>
    public class ZoomPanImageView : ImageView
    {
        public ZoomPanImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Reset();
        }

        public float ZoomFactor { get; set; }

        public float PanX { get; set; }

        public float PanY { get; set; }

        public void Reset()
        {
            ZoomFactor = 1;
            PanX = 0;
            PanY = 0;
            Invalidate();
        }
    }
}
