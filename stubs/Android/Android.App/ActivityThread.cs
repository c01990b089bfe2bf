// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.App
{
    /// <summary>
    /// What the app asks of the system, kept for the host that plays Android's part: the activities started (Intents,
    /// in order), the dialogs showing, and Changed, raised on the main looper after any of these changes or an activity
    /// finishes. The host creates each started activity and drives it with Activity.Perform*().
    /// </summary>
    public static class ActivityThread
    {
        public static readonly ConcurrentQueue<Intent> StartedActivities = new ConcurrentQueue<Intent>();

        public static readonly List<Dialog> ShowingDialogs = new List<Dialog>();

        public static event Action Changed;

        internal static void StartActivity(Intent intent)
        {
            StartedActivities.Enqueue(intent);
            NotifyChanged();
        }

        internal static void NotifyChanged()
        {
            if (Looper.MainLooper != null)
                new Handler(Looper.MainLooper).Post(() =>
                {
                    if (Changed != null)
                        Changed();
                });
        }
    }
}
