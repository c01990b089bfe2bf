// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Java.IO
{
    /// <summary>A file path.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; private set; }

        /// <summary>The directory at the path, created when missing (as Android does for the app's own directories).</summary>
        internal static File Dir(string path)
        {
            System.IO.Directory.CreateDirectory(path);
            return new File(path);
        }
    }
}
