// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using System.IO;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    /// <summary>
    /// The app's context: its files under Android.OS.Environment.DataDirectory/data/(package), its resources
    /// (see Resources.Register), and activities it starts, recorded in Android.App.ActivityThread for the host.
    /// </summary>
    public class ContextWrapper : Context
    {
        private static readonly PackageManager _packageManager = new PackageManager();

        public override Resources Resources { get { return Resources.System; } }

        public override PackageManager PackageManager { get { return _packageManager; } }

        public override string PackageName { get { return Resources.System.PackageName; } }

        private string DataDir
        {
            get { return Path.Combine(Android.OS.Environment.DataDirectory.AbsolutePath, "data", PackageName); }
        }

        public override Java.IO.File FilesDir
        {
            get { return Java.IO.File.Dir(Path.Combine(DataDir, "files")); }
        }

        public override Java.IO.File GetExternalFilesDir(string type)
        {
            var dir = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Android", "data", PackageName, "files");
            return Java.IO.File.Dir(type == null ? dir : Path.Combine(dir, type));
        }

        public override ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return Android.App.SharedPreferencesImpl.Open(Path.Combine(DataDir, "shared_prefs", name + ".xml"));
        }

        /// <summary>No other package is installed on the host.</summary>
        public override Context CreatePackageContext(string packageName, PackageContextFlags flags)
        {
            throw new PackageManager.NameNotFoundException(packageName);
        }

        public override Stream OpenFileInput(string name)
    {
        // A missing file throws System.IO.FileNotFoundException here, unlike Android, which throws
        // Java.IO.FileNotFoundException.
        return File.OpenRead(Path.Combine(FilesDir.AbsolutePath, name));
    }

    public override void StartActivity(Intent intent)
        {
            Android.App.ActivityThread.StartActivity(intent);
        }

        public override Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case InputMethodService:
                    return Android.Views.InputMethods.InputMethodManager.Instance;
                default:
                    return base.GetSystemService(name);
            }
        }
    }
}
