// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Media
{
    /// <summary>The host has no media library to add files to.</summary>
    public static class MediaScannerConnection
    {
        public static void ScanFile(Android.Content.Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
        }

        public interface IOnScanCompletedListener : Android.Runtime.IJavaObject
        {
        }
    }
}
