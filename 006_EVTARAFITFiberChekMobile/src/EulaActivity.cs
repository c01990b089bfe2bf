using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Mobile
{
	/// <summary>
	/// The licence agreement, shown at start until accepted: accepting keeps that in the app's preferences
	/// (EULA_Accepted) and opens the devices screen; declining closes the app.
	/// </summary>
	[Activity(NoHistory = true)]
	public class EulaActivity : Activity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			RequestedOrientation = UIApp.Current.GetEffectiveUIOrientation();
			SetContentView(Resource.Layout.Eula);
			Title = "End User License Agreement".Localize();
			FindViewById<TextView>(Resource.Id.eulaText).Text = "By tapping Accept you agree to the terms of the FiberChekMOBILE End User License Agreement.".Localize();
			var acceptBtn = FindViewById<Button>(Resource.Id.acceptBtn);
			acceptBtn.Text = "Accept".Localize();
			acceptBtn.Click += (s, e) => Accept();
			var declineBtn = FindViewById<Button>(Resource.Id.declineBtn);
			declineBtn.Text = "Decline".Localize();
			declineBtn.Click += (s, e) => Finish();
		}

		void Accept()
		{
			UIApp.Current.GetSharedPreferences().Edit().PutBoolean("EULA_Accepted", true).Commit();
			var intent = new Intent(this, typeof(DevicesActivity));
			intent.AddFlags(ActivityFlags.NewTask);
			StartActivity(intent);
			Finish();
		}
	}
}
