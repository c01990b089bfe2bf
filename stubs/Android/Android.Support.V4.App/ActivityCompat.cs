// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Android.Support.V4.App
{
    /// <summary>The host grants every permission asked for, answering on the main looper.</summary>
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            var granted = permissions.Select(p => Permission.Granted).ToArray();
            new Handler(Looper.MainLooper).Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, granted));
        }
    }
}
