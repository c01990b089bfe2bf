// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System.IO;

namespace Android.OS
{
    /// <summary>The host's storage: under the user's local application data folder, AndroidHost/data and AndroidHost/sdcard.</summary>
    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        private static string Root
        {
            get { return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "AndroidHost"); }
        }

        public static Java.IO.File DataDirectory { get { return Java.IO.File.Dir(Path.Combine(Root, "data")); } }

        public static Java.IO.File ExternalStorageDirectory { get { return Java.IO.File.Dir(Path.Combine(Root, "sdcard")); } }

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return Java.IO.File.Dir(Path.Combine(ExternalStorageDirectory.AbsolutePath, type));
        }
    }
}
