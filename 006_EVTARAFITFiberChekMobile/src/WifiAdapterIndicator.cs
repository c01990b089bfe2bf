/*
 * Mirrors a PacuIndicatorVM in a small view. The whole view shows only while IsConnected is true,
 * the wifi image follows IsWifiConnected, and the battery image's level follows BatteryLevel.
 * SetViewModel moves the PropertyChanged subscription to the new model and replays all three
 * property names, so the view matches that model at once. Changes raised off the main thread are
 * re-posted to the UI thread. Tapping the view opens a popup tooltip.
 */
using Android.Support.V7.Widget;
using EVTARA.FIT.FiberChek.Application.PACU;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Mobile.Utils;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Mobile
{
	public class WifiAdapterIndicator : FrameLayout
	{
		private ImageView _wifiImage, _batteryImage;
		private PacuIndicatorVM _viewModel;

		public WifiAdapterIndicator(Context context)
			: base(context)
		{
			Inflate(Context, Resource.Layout.WifiAdapterIndicator, this);
			_wifiImage = FindViewById<ImageView>(Resource.Id.wifi_image);
			_batteryImage = FindViewById<ImageView>(Resource.Id.wifi_battery_image);

			// Stays hidden until a view model reports IsConnected.
			Visibility = ViewStates.Invisible;
			_wifiImage.Visibility = ViewStates.Invisible;

			Click += this_Click;
		}

		public void SetViewModel(PacuIndicatorVM viewModel)
		{
			// Unsubscribing first keeps an old model from updating this view after it is replaced.
			if (_viewModel != null)
				_viewModel.PropertyChanged -= viewModel_PropertyChanged;
			_viewModel = viewModel;
			if (_viewModel != null)
			{
				_viewModel.PropertyChanged += viewModel_PropertyChanged;
				viewModel_PropertyChanged(null, new PropertyChangedEventArgs("IsConnected"));
				viewModel_PropertyChanged(null, new PropertyChangedEventArgs("IsWifiConnected"));
				viewModel_PropertyChanged(null, new PropertyChangedEventArgs("BatteryLevel"));
			}
			else
			{
				Visibility = ViewStates.Invisible;
			}
		}

		private void this_Click(object sender, System.EventArgs e)
		{
			var message = "FBPP Wireless Adapter";
			// A negative BatteryValue keeps the fixed label; otherwise the localized tooltip is
			// formatted with the value.
			if (_viewModel.BatteryValue >= 0)
				message = "WifiAdapterTooltip".Localize(_viewModel.BatteryValue);
			var popupContent = LayoutInflater.FromContext(Context).Inflate(Resource.Layout.TooltipWindow, null);
			popupContent.FindViewById<TextView>(Resource.Id.message).Text = message;

			var popupWindow = new PopupWindow(popupContent, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			popupWindow.OutsideTouchable = true;
			popupWindow.Focusable = true;
			popupWindow.SetBackgroundDrawable(new ColorDrawable(Color.White));
			// Elevation exists only from API 21.
			if ((int) Build.VERSION.SdkInt >= 21)
				popupWindow.Elevation = 15;

			var toolbar = DroidUtils.GetAncestors(this).OfType<Toolbar>().FirstOrDefault();
			// The gravity overload of ShowAsDropDown needs API 19; without it, or without a
			// Toolbar ancestor, the popup drops 20 pixels below this view.
			if (toolbar != null && (int)Build.VERSION.SdkInt >= 19)
			{
				popupWindow.ShowAsDropDown(toolbar, 0, 0, GravityFlags.Bottom | GravityFlags.Right);
			}
			else
			{
				popupWindow.ShowAsDropDown(this, 0, 20);
			}
		}

		private void viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!UIApp.IsMainThread())
			{
				// Re-enters this handler on the UI thread with the same arguments, since views may
				// only change there.
				UIApp.BeginInvokeOnUIThread(() => viewModel_PropertyChanged(sender, e));
				return;
			}

			switch (e.PropertyName)
			{
				case "IsConnected":
					if (_viewModel.IsConnected)
						Visibility = ViewStates.Visible;
					else
						Visibility = ViewStates.Invisible;
					break;

				case "IsWifiConnected":
					if (_viewModel.IsWifiConnected)
						_wifiImage.Visibility = ViewStates.Visible;
					else
						_wifiImage.Visibility = ViewStates.Invisible;
					break;

				case "BatteryLevel":
					// BatteryLevel is cast to int for SetImageLevel, which selects what the
					// battery drawable shows.
					_batteryImage.SetImageLevel((int) _viewModel.BatteryLevel);
					break;
			}
		}
	}
}
