// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using Android.Util;

namespace Android.Views
{
    /// <summary>The host's one display: a 1080 x 1920 phone screen.</summary>
    public class Display : Java.Lang.Object
    {
        public SurfaceOrientation Rotation { get { return SurfaceOrientation.Rotation0; } }

        public void GetRealMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = 1080;
            outMetrics.HeightPixels = 1920;
            outMetrics.Density = 3f;
            outMetrics.ScaledDensity = 3f;
            outMetrics.DensityDpi = 480;
            outMetrics.Xdpi = 480f;
            outMetrics.Ydpi = 480f;
        }
    }
}
