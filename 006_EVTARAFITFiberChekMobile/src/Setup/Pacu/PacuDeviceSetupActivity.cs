/*
 * Shows a PACU device's setup as a three-entry master list of information, settings and firmware,
 * each opening a fragment built on one child of the DeviceSetup model. The model is fetched from a
 * temporary reference whose id arrives in the intent. On recreation it is carried over from the
 * previous instance instead of being looked up again.
 */
using Android.App;
using Android.OS;
using Android.Views;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.PACU;
using EVTARA.FIT.FiberChek.Mobile.UI;
using EVTARA.FIT.FiberChek.Mobile.Utils;
using Unity;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Mobile.Setup.Pacu
{
	[Activity(WindowSoftInputMode = SoftInput.AdjustResize)]
	public class PacuDeviceSetupActivity : SetupActivity
	{
		DeviceSetup _deviceSetup;
		string _masterTitle;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		protected override bool ShouldLoadModelInBackground
		{
			get { return false; }
		}

		protected override void OnRecreate(MasterDetailActivity previousInstance)
		{
			base.OnRecreate(previousInstance);
			var prev = (PacuDeviceSetupActivity)previousInstance;
			_model = _deviceSetup = prev._deviceSetup;
			_masterTitle = prev._masterTitle;
		}

		protected override string MasterTitle { get { return _masterTitle; } }

		protected override IList<MenuItem> CreateMenuItems()
		{
			return new List<MenuItem>
			{
				new MenuItem("Device Information".Localize(), 0, null),
				new MenuItem("Device Settings".Localize(), 0, null),
				new MenuItem("Firmware".Localize(), 0, null)
			};
		}

		protected override void LoadModel()
		{
			// The launching code must put the int id under "TempRefKey". If the reference is not a
			// DeviceSetup, the model and the title stay null.
			var id = Intent.Extras.GetInt("TempRefKey");
			_model = _deviceSetup = UIApp.GetTempRef(id) as DeviceSetup;
			if (_deviceSetup != null)
			{
				_masterTitle = _deviceSetup.Name.Value;
			}
		}

		protected override Fragment NewFragmentForIndex(int index)
		{
			switch (index)
			{
				case 0:
					// Indices follow the order of CreateMenuItems. Single requires exactly one
					// child of each type and throws otherwise.
					return new SCFDeviceInfoFragment(_deviceSetup.Children.OfType<EVTARA.FIT.FiberChek.Application.ORCA.DeviceInfoSetup>().Single());
				case 1:
					return new PacuDeviceSettingsFragment(_deviceSetup.Children.OfType<PowerSettingsSetup>().Single());
				case 2:
					return new CommonFirmwareUpdateFragment(_deviceSetup.Children.OfType<EVTARA.FIT.FiberChek.Application.Setup.CommonFirmwareUpdateModel>().Single());
				default:
					return new PlaceholderFragment(GetTagForIndex(index));
			}
		}

		protected override void OnCommittingChanges()
		{
			_busyOverlay.Show();
		}

		protected override void OnChangesCommitted() { }
	}
}
