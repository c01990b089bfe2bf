/*
 * Shows the splash view, makes sure storage and location permissions are held, waits for the
 * application's startup to finish, then opens the device list if the stored EULA flag is true, or
 * the EULA screen otherwise. OnCreate chooses the path: with permissions it either hooks
 * StartupFinished or continues at once; without them it asks the system, and
 * OnRequestPermissionsResult starts initialization on a worker thread once storage is granted.
 * Both paths end in OnStartupFinished, which launches the next activity and finishes this one.
 */
using System;

using Android.App;
using Android.Views;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using EVTARA.FIT.DotNetCommons;
using ApplicationDotNet = EVTARA.FIT.FiberChek.Mobile.Application;

namespace EVTARA.FIT.FiberChek.Mobile
{
	/// <summary>
	/// NoHistory keeps the splash off the back stack, and declaring size and orientation changes
	/// stops Android recreating the activity on rotation, so OnCreate does not run again and
	/// subscribe to StartupFinished a second time.
	/// </summary>
	[Activity(MainLauncher = true, Theme = "@style/SplashScreenNew", NoHistory = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.ScreenLayout | ConfigChanges.Orientation)]
	public class SplashScreenActivity : Activity
	{
        /// <summary>
        /// Request code sent with the whole batch of storage and location permissions, and matched
        /// again in OnRequestPermissionsResult.
        /// </summary>
        const int ExternalStoragePermissionsCode = 112358;
        const int LocationPermisionsCode = 314159;

        View _busySpinner;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(new SplashScreenView(this));

			// The spinner comes from the view tree built by SplashScreenView; it is hidden unless
			// startup work is still pending.
			_busySpinner = FindViewById(Resource.Id.AppBusySpinner);
			_busySpinner.Visibility = ViewStates.Invisible;

            if (UIApp.Current.HasRequiredPermissions())
            {
                // If startup has already finished, the event will not be raised again, so the next
                // screen is launched directly instead of subscribing.
                if (!ApplicationDotNet.Current.IsStartupFinished)
                {
                    _busySpinner.Visibility = ViewStates.Visible;
                    ApplicationDotNet.Current.StartupFinished += application_StartupFinished;
                }
                else
                {
                    OnStartupFinished();
                }
            }
            else
            {
                RequestPermissions();
            }
        }

        void application_StartupFinished(object sender, EventArgs e)
        {
            OnStartupFinished();
        }

        void OnStartupFinished()
        {
            if (UIApp.Current.GetSharedPreferences().GetBoolean("EULA_Accepted", false))
            {
                LaunchActivity(typeof(DevicesActivity));
            }
            else
            {
                LaunchActivity(typeof(EulaActivity));
            }
        }

        /// <summary>
        /// NewTask starts the target in a new task, and Finish closes the splash so going back does
        /// not show it again.
        /// </summary>
        void LaunchActivity(Type activityType)
        {
            Intent intent = new Intent(this, activityType);
            intent.AddFlags(ActivityFlags.NewTask);
            StartActivity(intent);
            Finish();
        }

        private void ViewLayout(int layoutID)
        {
            Intent intent = new Intent(this, typeof(LayoutViewer));
            intent.AddFlags(ActivityFlags.NewTask);
            intent.PutExtra("LayoutID", layoutID);
            StartActivity(intent);
            Finish();
        }

        void RequestPermissions()
        {
            try
            {
                var permissionsToRequest = new System.Collections.Generic.List<string>();

                if (!UIApp.Current.HasStoragePermissions())
                {
                    permissionsToRequest.Add(Android.Manifest.Permission.ReadExternalStorage);
                    permissionsToRequest.Add(Android.Manifest.Permission.WriteExternalStorage);
                }

                if (!UIApp.Current.HasLocationPermissions())
                {
                    permissionsToRequest.Add(Android.Manifest.Permission.AccessFineLocation);
                }

                UIApp.Current.BootLog("RequestPermissions: " + String.Join(", ", permissionsToRequest));

                if (permissionsToRequest.Count > 0)
                {
                    ActivityCompat.RequestPermissions(this, permissionsToRequest.ToArray(), ExternalStoragePermissionsCode);
                }
            }
            catch (Exception e)
            {
                UIApp.Current.BootLog("Exception requesting permissions:\r\n{0}", e);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            UIApp.Current.BootLog("OnRequestPermissionResult: requestCode = {0}, permissions = {1}, grantResults = {2}",
                requestCode,
                string.Join(",", permissions),
                string.Join(",", grantResults));

            if (requestCode == ExternalStoragePermissionsCode)
            {
                bool readStorageSucceeded = true;
                bool writeStorageSucceeded = true;

                // Bounding by both lengths keeps arrays of different sizes from throwing. Both
                // flags start true, so a storage permission missing from the result counts as
                // granted: a result holding only AccessFineLocation leaves both true.
                for (int i = 0; i < permissions.Length && i < grantResults.Length; i++)
                {
                    if (permissions[i] == Android.Manifest.Permission.ReadExternalStorage)
                    {
                        readStorageSucceeded = (grantResults[i] == Permission.Granted);
                    }
                    else if (permissions[i] == Android.Manifest.Permission.WriteExternalStorage)
                    {
                        writeStorageSucceeded = (grantResults[i] == Permission.Granted);
                    }
                }

                if (readStorageSucceeded && writeStorageSucceeded)
                {
                    _busySpinner.Visibility = ViewStates.Visible;
                    ApplicationDotNet.Current.StartupFinished += application_StartupFinished;

                    // The handler is attached before Initialize runs on the UI thread and Start is
                    // queued to the thread pool, so the StartupFinished raised by that startup is
                    // not missed.
                    ApplicationDotNet.Current.Initialize();
                    System.Threading.ThreadPool.QueueUserWorkItem((_) => {
                        ApplicationDotNet.Current.Start();
                    });
                }
                else
                {
                    string msg = "PermissionsWarning".Localize();
                    // The answer r is not examined; closing the dialog either way asks for the
                    // missing permissions again.
                    new MessageBoxDialog("", msg, Applications.MessageBoxResponse.YesNo, r => {
                        RequestPermissions();
                    }).Show(this.FragmentManager, "MessageBox");
                }
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }
	}
}
