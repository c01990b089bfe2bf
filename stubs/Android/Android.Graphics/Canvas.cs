// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Graphics
{
    /// <summary>Drawing calls do nothing in the stand-in.</summary>
    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap)
        {
            // Drawing does nothing in the stand-in, so the bitmap is not kept.
        }

        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
        {
            // Drawing does nothing in the stand-in.
        }

        public void DrawCircle(float cx, float cy, float radius, Paint paint)
        {
            // Drawing does nothing in the stand-in.
        }

        public void DrawPath(Path path, Paint paint)
        {
            // Drawing does nothing in the stand-in.
        }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
            // Drawing does nothing in the stand-in.
        }
    }
}
