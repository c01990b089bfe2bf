/*
 * Hosts a TroubleshootingFragment inside the toolbar activity and sets the orientation to the
 * app's effective UI orientation.
 */
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using EVTARA.FIT.FiberChek.Mobile.Setup;

namespace EVTARA.FIT.FiberChek.Mobile.Utils
{
	using System;
	using Android.App;
	using Android.Content.PM;
	using Android.Graphics;
	using Android.OS;
	using Android.Views;
	using Android.Widget;
	using EVTARA.FIT.DotNetCommons;

	[Activity(Label = "Fragment Viewer")]
	public class FragmentViewer : ToolbarActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			RequestedOrientation = UIApp.Current.GetEffectiveUIOrientation();
		}

		protected override View LoadContentView()
		{
			// The fragment goes into the mainFragment container under the tag "MyFragment"; null
			// is returned as the content view.
			var fragment = this.FragmentManager.BeginTransaction();
			var mainFragment = LoadFragment();
			fragment.Replace(Resource.Id.mainFragment, mainFragment, "MyFragment");
			fragment.Commit();
			return null;
		}

		private Fragment LoadFragment()
		{
			return new TroubleshootingFragment();
		}
	}
}
