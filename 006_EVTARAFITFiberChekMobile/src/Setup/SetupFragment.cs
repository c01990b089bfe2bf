/*
 * Base for setup screens: stores the setup group being edited and sets RetainInstance, so the
 * fragment object survives activity recreation.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using EVTARA.FIT.Applications.Setup;

namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
	public class SetupFragment : Fragment
	{
		public SetupFragment(ISetupGroup model)
		{
			Model = model;
			RetainInstance = true;
		}

		public ISetupGroup Model
		{
			get;
			protected set;
		}
	}
}
