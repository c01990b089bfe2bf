// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>Shows an image: keeps the resource id, bitmap or drawable it was given.</summary>
    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int ImageResource { get; private set; }

        public Bitmap ImageBitmap { get; private set; }

        public void SetImageResource(int resId)
        {
            Android.Content.Res.Resources.GetName(resId);
            ImageResource = resId;
        }

        public Drawable Drawable { get; private set; }

        public int ImageLevel { get; private set; }

        public void SetImageDrawable(Drawable drawable)
        {
            Drawable = drawable;
        }

        public void SetImageLevel(int level)
        {
            ImageLevel = level;
        }

        public void SetImageBitmap(Bitmap bm)
        {
            ImageBitmap = bm;
        }
    }
}
