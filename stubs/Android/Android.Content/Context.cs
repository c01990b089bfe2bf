// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string WindowService = "window";
        public const string UsbService = "usb";
        public const string LocationService = "location";

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            if (name == UsbService)
                return Android.Hardware.Usb.UsbManager.Service;
            if (name == LocationService)
                return Android.Locations.LocationManager.Service;
            // Any other name, InputMethodService included, gives null in this stub, unlike
            // Android, which returns an InputMethodManager for "input_method".
            return name == WindowService ? new Android.Views.WindowManager() : null;
        }

        public const string InputMethodService = "input_method";

        public abstract Android.Content.Res.Resources Resources { get; }
        public abstract Android.Content.PM.PackageManager PackageManager { get; }
        public abstract string PackageName { get; }
        public abstract Java.IO.File FilesDir { get; }
        public abstract Java.IO.File GetExternalFilesDir(string type);
        public abstract ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode);
        public abstract Context CreatePackageContext(string packageName, PackageContextFlags flags);
        public abstract void StartActivity(Intent intent);
        public abstract System.IO.Stream OpenFileInput(string name);
    }
}
