// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Graphics
{
    public class PointF : Java.Lang.Object
    {
        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }

        public float Y { get; set; }
    }
}
