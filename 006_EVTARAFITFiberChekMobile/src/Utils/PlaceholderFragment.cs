/*
 * A fragment that inflates FragmentLayout and shows a title in its statusText view,
 * "[Placeholder]" when it is built with no arguments.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EVTARA.FIT.FiberChek.Mobile;

namespace EVTARA.FIT.FiberChek.Mobile.Utils
{
	//A placeholder fragment containing a simple view.
	public class PlaceholderFragment : Android.App.Fragment
	{
		private string _title;

		public PlaceholderFragment() : this("[Placeholder]")
		{
		}

		public PlaceholderFragment(string title)
		{
			_title = title;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// attachToRoot is false because the fragment manager adds the returned view to the
			// container itself.
			var fragment = inflater.Inflate(Resource.Layout.FragmentLayout, container, false);

			fragment.FindViewById<TextView>(Resource.Id.statusText).Text = _title;

			return fragment;
		}
	}
}
