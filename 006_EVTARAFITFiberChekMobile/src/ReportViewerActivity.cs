/*
 * Shows a report file passed in the "OpenUrl" intent extra, choosing the viewer by file extension.
 * Images are decoded into an ImageView. CSV files are handed to another app and this activity
 * closes. Anything else loads in a WebView. The toolbar's up button and the back key both go
 * through OnBackPressed, which first walks back through WebView history. The share button sends
 * the same location as a stream, typed as image or text by the same extension test. The decoded
 * bitmap is owned here and recycled when it is replaced and in OnDestroy.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Mobile.Utils;
using Color = Android.Graphics.Color;
using Thread = System.Threading.Thread;
using Path = System.IO.Path;


namespace EVTARA.FIT.FiberChek.Mobile
{
	[Activity]
	public class ReportViewerActivity : AppCompatActivity
	{
		private WebView _webView;
		private ImageView _imageView;
		private string _url;
		/// <summary>
		/// Owned by this activity; released before a new image is decoded and when the activity is
		/// destroyed.
		/// </summary>
		private Bitmap _imageBitmap;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.ReportViewerActivity);

			var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SupportActionBar.SetHomeButtonEnabled(true);
			toolbar.NavigationClick += toolbar_NavigationClick;

			FindViewById<Button>(Resource.Id.shareButton).Click += shareButton_Click;

			_webView = FindViewById<WebView>(Resource.Id.webViewReport);
			_webView.SetWebViewClient(new WebViewClient());
			_webView.Settings.JavaScriptEnabled = true;
			_webView.Settings.BuiltInZoomControls = true;
			_webView.Settings.DisplayZoomControls = false;
			_webView.Settings.UseWideViewPort = true;
			_webView.SetInitialScale(100);
		
			_imageView = FindViewById<ImageView>(Resource.Id.imageViewReport);

			// With no extra named "OpenUrl", nothing is loaded and the title is left unchanged.
			_url = Intent.Extras.GetString("OpenUrl");
			if (_url != null)
			{
				Title = Path.GetFileName(_url);
				// Lower-casing lets ".JPG" match the image cases; an unlisted or missing extension
				// falls through to the WebView.
				switch (Path.GetExtension(_url).ToLowerInvariant())
				{
					case ".png":
					case ".jpg":
					case ".jpeg":
						ShowImage(_url);
						break;
					case ".csv":
						ShowCSV(_url);
						break;
					default:
						ShowWebView(_url);
						break;
				}
			}
		}

		private void ShowWebView(string url)
		{
			if (!url.StartsWith("http") && !url.StartsWith("file:///"))
				url = "file:///" + url;
			_webView.LoadUrl(url);
			_webView.Visibility = ViewStates.Visible;
		}

		private void ShowImage(string url)
		{
			if (_imageBitmap != null)
			{
				_imageBitmap.Recycle();
				_imageBitmap.Dispose();
			}
			if (url.StartsWith("file:///"))
				url = url.Substring(8);
			_imageBitmap = BitmapFactory.DecodeFile(url);
			_imageView.SetImageBitmap(_imageBitmap);
			_imageView.Visibility = ViewStates.Visible;
		}

		private void ShowCSV(string url)
		{
			try
			{
				var intent = new Intent();
				intent.SetAction(Intent.ActionView);
				intent.SetDataAndType(Android.Net.Uri.Parse("file://" + url), "text/csv");
				intent.AddFlags(ActivityFlags.GrantReadUriPermission);
				// Set only once the chooser has started, so an ActivityNotFoundException leads to
				// a second attempt with the "text/txt" type.
				var success = false; 
				try
				{
					StartActivity(Intent.CreateChooser(intent, "Open using...".Localize()));
					success = true;
				}
				catch (ActivityNotFoundException)
				{
				}

				if (!success)
				{
					intent = new Intent();
					intent.SetAction(Intent.ActionView);
					intent.SetDataAndType(Android.Net.Uri.Parse("file://" + url), "text/txt");
					intent.AddFlags(ActivityFlags.GrantReadUriPermission);
					try
					{
						StartActivity(Intent.CreateChooser(intent, "Open using...".Localize()));
					}
					catch (ActivityNotFoundException)
					{
						Toast.MakeText(this, "There are no text viewers installed.".Localize(), ToastLength.Short).Show();
					}
				}

				// Runs whether or not a viewer opened, since the CSV is never shown in this
				// activity.
				Finish();
			}
			catch (Exception ex)
			{
				UIApp.Current.OnUnhandledException(ex, false, false);
			}
		}

		void toolbar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
		{
			OnBackPressed();
		}

		private void shareButton_Click(object sender, EventArgs e)
		{
			var shareIntent = new Intent(Intent.ActionSend);
			var ext = Path.GetExtension(_url).ToLowerInvariant();
			if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
			{
				shareIntent.SetType("image/*");
			}
			else
			{
				shareIntent.SetType("text/*");
			}
			var url = _url;
			if(!url.StartsWith("http") && !url.StartsWith("file:///"))
				url = "file:///" + url;
			shareIntent.PutExtra(Intent.ExtraStream, Android.Net.Uri.Parse(url));
			StartActivity(shareIntent);
		}

		public override void OnBackPressed()
		{
			// Back steps through pages visited in the WebView before it leaves the activity.
			if (_webView.CanGoBack())
			{
				_webView.GoBack();
			}
			else
			{
				base.OnBackPressed();
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (_imageBitmap != null)
			{
				_imageBitmap.Recycle();
				_imageBitmap.Dispose();
			}
		}
	}
}
