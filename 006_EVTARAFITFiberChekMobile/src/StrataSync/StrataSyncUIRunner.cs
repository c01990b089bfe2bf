/*
 * Runs a StrataSync "sync all" from the UI and also acts as the login view and the access-token
 * store for the sync manager. The constructor registers the instance in the Unity container under
 * both interfaces, and the manager arrives afterwards through the injection method, so SyncAll
 * depends on that injection having happened. SyncAll checks server reachability and login on
 * worker threads, then shows SyncStatusDialog while the manager syncs, and finally records a usage
 * event. DoLogin is meant for worker threads: it posts SSLoginDialog to the UI thread and blocks
 * until that dialog is dismissed. The token is persisted in shared preferences.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.Mobile.Setup;
using Unity;

namespace EVTARA.FIT.FiberChek.Mobile.StrataSync
{
	public class StrataSyncUIRunner : IAccessTokenStore, IStrataSyncLoginView
	{
		private IStrataSyncManager2 _strataSyncMgr;
		private IMessageBoxService _msgBoxSvc;
		private INotificationService _noteSvc;

		public StrataSyncUIRunner(IUnityContainer container, IMessageBoxService msgBoxSvc, INotificationService noteSvc)
		{
			container.RegisterInstance<IAccessTokenStore>(this);
			container.RegisterInstance<IStrataSyncLoginView>(this);
			_msgBoxSvc = msgBoxSvc;
			_noteSvc = noteSvc;
		}

		[InjectionMethod]
		public void SetStrataSyncMgr(IStrataSyncManager2 strataSyncMgr)
		{
			_strataSyncMgr = strataSyncMgr;
		}

		/// <summary>
		/// Being async void, the method returns to its caller at the first await, and the caller
		/// cannot wait for the sync to finish.
		/// </summary>
		public async void SyncAll(Java.Lang.Object callingView)
		{
			SyncResult2 result = 0; // 2039865: default value is never expected to be used, but needs assignment to shut compiler up
			var ustats = new Dictionary<string, string>();
			string msg = null;
			bool doLogin = false;
			bool canReachServer = false;
				
			await Task.Run(() =>
			{
				// The busy item is dismissed before any warning is shown, so the two never appear
				// together.
				var busyItem = _noteSvc.PostBusyItem("StrataSyncUIRunner.InitializingStrataSync");
				canReachServer = _strataSyncMgr.CanReachServer();
				if (!canReachServer)
				{
					msg = "NoInternetConnectionError2".Localize();
				}
				else
				{
					doLogin = _strataSyncMgr.GetNeedsLogin();
				}
					busyItem.Dismiss();
				if (msg != null)
					_msgBoxSvc.Show(msg, "", MessageBoxResponse.OK, MessageBoxType.Warning);
			});

			if (!canReachServer)
			{
				result = SyncResult2.Error_NoInternet;
			}
			else
			{
				// When no login is needed, loggedIn stays true and the sync runs with the existing
				// token.
				bool loggedIn = true;
				if (doLogin)
				{
					LoginResult login = new LoginResult();
					await Task.Run(() =>
					{
						login = _strataSyncMgr.PerformLogin();
						// A network failure during login is reported to the user and recorded as
						// NoInternet in result but as "Error_LoginError" in the usage stats.
						if (login.NetworkError)
						{
							msg = "LoginFailedNetworkError".Localize();
							_msgBoxSvc.Show(msg, "", MessageBoxResponse.OK, MessageBoxType.Warning);
							result = SyncResult2.Error_NoInternet;
							ustats.Add("result", "Error_LoginError");
						}
						else if (login.AccessToken.IsNullOrEmpty())
						{
							result = SyncResult2.NeedsLogin;
							ustats.Add("result", "LoginFailed");
						}
					});

					// without an access token, go directly to tracking
					loggedIn = !login.AccessToken.IsNullOrEmpty();
				}

				if (loggedIn)
				{
					// The callbacks are taken from the dialog before it is shown. Status updates
					// that arrive before the dialog view exists are stored by the dialog and
					// replayed when the view is created.
					var dialog = new SyncStatusDialog();
					Action<SyncEventArgs> callbacks = dialog.GetCallbacks();
					dialog.Show(UIApp.Current.CurrentActivity);

					// ustats is passed to the manager's sync, so entries in the usage event may
					// come from there as well.
					await Task.Run(() => _strataSyncMgr.SyncAll(callbacks, ustats));
				}
			}

			// A "result" entry that is already present, for example one added on a login path, is
			// kept in place of result.
			if (!ustats.ContainsKey("result"))
				ustats.Add("result", result.ToString());
			string view = "unknown";
			// The usage event records which screen started the sync, with "unknown" for any other
			// caller.
			if (callingView is DrawerMenuFragment)
				view = "main";
			if (callingView is StrataSyncSetupFragment)
				view = "setup";
			ustats.Add("view", view);

			var parms = new Dictionary<string, string>();
			string devData = null;
			foreach (KeyValuePair<string, string> kvp in ustats)
			{
				if (kvp.Key == "devData")
					devData = kvp.Value;
				else
					parms.Add(kvp.Key, kvp.Value);
			}

			if (devData != null) // dev data gets put on end of usage stats
				parms.Add("devData", devData);
			ActivityMonitor.Instance.TrackEvent("StrataSync", "Sync All", parms);
		}
			
		/// <summary>
		/// Must not be called on the UI thread. WaitOne would block that thread, and the dialog
		/// posted to it could then never show or be dismissed.
		/// </summary>
		public LoginResult DoLogin(Activity activity)
		{
			string accessToken = null;
			var wait = new System.Threading.ManualResetEvent(false);
			UIApp.BeginInvokeOnUIThread(() =>
			{
				var dialog = new SSLoginDialog();
				dialog.Dismissed += (o, r) =>
				{
					accessToken = dialog.AccessToken;
					wait.Set();
				};
				dialog.Show(activity);
			});
			wait.WaitOne();
			// A cancelled dialog gives a null token, and this result never reports a network
			// error.
			return new LoginResult(accessToken, false);
		}

		public LoginResult DoLogin()
		{
			return DoLogin(UIApp.Current.CurrentActivity);
		}
			
		public string GetAccessToken()
		{
			// Returns null when no token has been stored yet.
			return UIApp.Current.GetSharedPreferences().GetString("StrataSyncAccessToken", null);
		}

		public void PutAccessToken(string accessToken)
		{
			ISharedPreferencesEditor editor = UIApp.Current.GetSharedPreferences().Edit();
			editor.PutString("StrataSyncAccessToken", accessToken);
			// Commit writes the preference synchronously before returning.
			editor.Commit();
		}
	}
}
