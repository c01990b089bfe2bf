// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using Android.Util;

namespace Android.Views
{
    /// <summary>The host's one display: a 1080 x 1920 phone screen, or (MakeTablet) a 2560 x 1600 tablet screen.</summary>
    public class Display : Java.Lang.Object
    {
        internal static int Width = 1080, Height = 1920, DensityDpi = 480;

        /// <summary>The host's tablet form, before the app starts: 2560 x 1600 at 320 dpi, 800 dp at its smallest width.</summary>
        public static void MakeTablet()
        {
            Width = 2560;
            Height = 1600;
            DensityDpi = 320;
        }

        /// <summary>The smallest width in dp, which picks the values-swNNNdp resources.</summary>
        internal static int SmallestWidthDp { get { return System.Math.Min(Width, Height) * 160 / DensityDpi; } }

        public SurfaceOrientation Rotation { get { return SurfaceOrientation.Rotation0; } }

        public void GetRealMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = Width;
            outMetrics.HeightPixels = Height;
            outMetrics.Density = DensityDpi / 160f;
            outMetrics.ScaledDensity = DensityDpi / 160f;
            outMetrics.DensityDpi = DensityDpi;
            outMetrics.Xdpi = DensityDpi;
            outMetrics.Ydpi = DensityDpi;
        }
    }
}
