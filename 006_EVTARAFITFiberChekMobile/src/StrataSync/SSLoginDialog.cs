/*
 * Shows a full-screen dialog whose WebView runs a StrataSync OAuth login and captures the access
 * token returned on the redirect. CreateDialog builds the view and connects the nested
 * WebViewClient's events, and OnStart then loads the authorize URL, so the WebView must exist
 * before OnStart runs. The client lets the WebView load pages under the server's base URL. When a
 * navigation reaches the callback URL with a fragment whose state matches, it raises
 * AccessTokenAcquired, and the dialog stores the token and dismisses. Cancel dismisses with
 * AccessToken left null, and callers read AccessToken once the dialog is dismissed.
 */
using System;
using System.Web;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.Mobile.UI;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Mobile.StrataSync
{
	public class SSLoginDialog : FCMDialog
	{
		private MyWebViewClient _webViewClient;
		private WebView _webView;
		private ProgressBar _progressBar;

		private static ILogger Logger = LoggingService.GetLogger(typeof(SSLoginDialog));

		protected override Dialog CreateDialog (Bundle savedInstanceState)
		{
			View view = Activity.LayoutInflater.Inflate(Resource.Layout.SSLoginDialog, null);

			Button cancelBtn = view.FindViewById<Button>(Resource.Id.cancelBtn);
			cancelBtn.Click += cancelBtn_Click;
			cancelBtn.Text = "Cancel".Localize();

			_webViewClient = new MyWebViewClient();
			// The progress bar is hidden on the first finished page only, because the handler
			// removes itself.
			_webViewClient.PageFinished += webViewClient_PageFinished;
			_webViewClient.AccessTokenAcquired += webViewClient_AccessTokenAcquired;
			_webView = view.FindViewById<WebView>(Resource.Id.webView);
			_webView.SetWebViewClient(_webViewClient);
			_webView.Settings.JavaScriptEnabled = true;
			_webView.Settings.BuiltInZoomControls = true;
			_webView.Settings.DisplayZoomControls = false;
			_webView.Settings.UseWideViewPort = true;

			_progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar1);

			Dialog dialog = new Dialog(Activity);
			dialog.Window.RequestFeature(WindowFeatures.NoTitle);
			// Asks for the soft keyboard to stay visible so the login form can be typed into
			// straight away.
			dialog.Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);

			dialog.SetContentView(view, DroidUtils.MatchParentLayoutParams());
			WindowManagerLayoutParams lp = new WindowManagerLayoutParams();
			lp.CopyFrom(dialog.Window.Attributes);
			// -1 is MATCH_PARENT, so the window fills the screen in both directions.
			lp.Width = -1;
			lp.Height = -1;
			dialog.Window.Attributes = lp;

			return dialog;
		}

		private void webViewClient_PageFinished (object sender, EventArgs e)
		{
			_webViewClient.PageFinished -= webViewClient_PageFinished;
			_progressBar.Visibility = ViewStates.Gone;
		}

		private void webViewClient_AccessTokenAcquired(object sender, string e)
		{
			// The token is set before Dismiss so that code reacting to the dismissal can already
			// read it.
			AccessToken = e;
			Dismiss();
		}

		private void cancelBtn_Click(object sender, EventArgs e)
		{
			Dismiss();
		}

		public string AccessToken { get; private set; }

		public override void OnStart()
		{
			base.OnStart();

			// response_type=token makes the server return the token in the URL fragment of the
			// redirect, which is where GetAccessToken looks for it.
			string url = string.Format("{0}/oauth/authorize?response_type=token&client_id={1}&state={2}&redirect_uri={3}",
				                            StrataSyncConfig.BaseUrl,
											StrataSyncConfig.ClientID,
				                            StrataSyncConfig.State,
				                            StrataSyncConfig.CallbackUrl);
			_webView.LoadUrl(url);
		}

		private class MyWebViewClient : WebViewClient
		{
			public event EventHandler PageFinished;
			public event EventHandler<string> AccessTokenAcquired;

			public override void OnPageFinished (WebView view, string url)
			{
				base.OnPageFinished(view, url);

				if (PageFinished != null)
					PageFinished(this, EventArgs.Empty);
			}

			/// <summary>
			/// The request-based overload forwards to the string overload so both Android callback
			/// paths behave the same.
			/// </summary>
			public override bool ShouldOverrideUrlLoading (WebView view, IWebResourceRequest request)
			{
				return ShouldOverrideUrlLoading(view, request.Url.ToString());
			}

			public override bool ShouldOverrideUrlLoading (WebView view, string url)
			{
				// Only the part before '#' is traced, so the token carried in the fragment never
				// reaches the log.
				int fragmentIndex = url.IndexOf('#');
				Logger.Trace("ShouldOverrideUrlLoading: " + (fragmentIndex < 0 ? url : url.Substring(0, fragmentIndex)));

				// Returning false lets the WebView itself load the server's own login pages.
				if (url.StartsWith(StrataSyncConfig.BaseUrl))
					return false;

				string accessToken = GetAccessToken(url);
				if (!string.IsNullOrWhiteSpace(accessToken))
				{
					if (AccessTokenAcquired != null)
						AccessTokenAcquired(this, accessToken);

					// Returning true keeps the WebView from actually navigating to the callback
					// URL.
					return true;
				}

				return base.ShouldOverrideUrlLoading(view, url);
			}

			private static string GetAccessToken(string uri)
			{
				if (!uri.StartsWith(StrataSyncConfig.CallbackUrl))
					return null;

				int hashIndex = uri.IndexOf('#');
				// A URL ending in '#' counts as having no fragment, so it yields null rather than
				// an empty parse.
				if (hashIndex < 0 || hashIndex + 1 >= uri.Length)
					return null;

				// For a fragment such as "access_token=abc&state=xyz", the parsed pairs give "abc"
				// for access_token and "xyz" for state.
				var queryString = HttpUtility.ParseQueryString(uri.Substring(hashIndex + 1));
				// The state must equal the value sent in the authorize URL; otherwise no token is
				// returned.
				if (queryString.Get("state") != StrataSyncConfig.State)
				{
					Logger.Warn("State parameter doesn't match, possibly because of cross-site attack.");
					return null;
				}

				return queryString.Get("access_token");
			}
		}
	}
}
