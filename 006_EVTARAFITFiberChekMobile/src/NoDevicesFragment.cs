/*
 * Fragment shown when no device is attached. It inflates its layout without a parent view and sets
 * the layout's text view to a localized prompt asking the user to plug in a device.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

using Activity = Android.App.Activity;

using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Mobile
{
	public class NoDevicesFragment : Android.App.Fragment
	{
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.NoDevicesFragment, null);
			TextView textView = view.FindViewById<TextView>(Resource.Id.TextView);
			textView.Text = "Plug in a device to get started.".Localize();
			return view;
		}
	}
}
