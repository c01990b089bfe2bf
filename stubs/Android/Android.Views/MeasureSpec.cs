// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Views
{
    public static class MeasureSpec
    {
        public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
        {
            return (size & 0x3fffffff) | (int)mode;
        }

        public static int GetSize(int measureSpec)
        {
            return measureSpec & 0x3fffffff;
        }
    }
}
