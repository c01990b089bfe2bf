/*
 * Launched when a USB device matching the supported_devices resource is attached, and shows no UI
 * of its own. If the application has not finished starting, it starts the splash screen in a new
 * task; it then finishes itself, and NoHistory keeps it off the back stack.
 */
using System.Runtime;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Mobile
{
    [Activity(NoHistory = true)]
    [IntentFilter(new string[] { "android.hardware.usb.action.USB_DEVICE_ATTACHED" })]
    [MetaData("android.hardware.usb.action.USB_DEVICE_ATTACHED", Resource = "@xml/supported_devices")]
    public class USBActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (!Mobile.Application.Current.IsStartupFinished) {
                Intent splash = new Intent(this, typeof(SplashScreenActivity));
                splash.AddFlags(ActivityFlags.NewTask);
                StartActivity(splash);
            }
            Finish();
        }
    }
}
