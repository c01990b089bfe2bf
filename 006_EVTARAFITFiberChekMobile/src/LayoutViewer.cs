using Android.App;
using Android.OS;

namespace EVTARA.FIT.FiberChek.Mobile
{
	/// <summary>
	/// Shows one of the app's layouts, given by its id in the Intent (LayoutID): a developer's view of a screen.
	/// </summary>
	[Activity(Label = "Layout Viewer")]
	public class LayoutViewer : Activity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Intent.Extras.GetInt("LayoutID"));
		}
	}
}
