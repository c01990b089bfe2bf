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
            return name == WindowService ? new Android.Views.WindowManager() : null;
        }
    }
}
