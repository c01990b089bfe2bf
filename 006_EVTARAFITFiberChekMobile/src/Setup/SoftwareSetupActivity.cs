/*
 * Hosts the software setup screen as a master list of sections, each opening a fragment built on a
 * child of the SoftwareSetup model resolved from the container. The Screen Orientation entry
 * appears only on non-phone devices, so NewFragmentForIndex shifts list positions back onto a
 * fixed numbering. The orientation fragment is the only section held by reference. It is kept
 * across recreation so OnCommittingChanges can tell it to report changes.
 */
using Android.App;
using Android.Views;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.LocationService;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Mobile.UI;
using EVTARA.FIT.FiberChek.Mobile.Utils;
using Unity;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
	[Activity(WindowSoftInputMode = SoftInput.AdjustResize)]
	public class SoftwareSetupActivity : SetupActivity
	{
		OrientationSetupFragment _orientationSetupFragment;

		ILocalizationManager _localizationMgr;
		ILocationService _locSvc; 

		bool _isPhone;

		protected override void OnCreate(Android.OS.Bundle bundle)
		{
			// The flag is read before base.OnCreate, so it is already set if the base invokes the
			// menu or fragment overrides during creation.
			_isPhone = Resources.GetBoolean(Resource.Boolean.is_phone);

			base.OnCreate(bundle);

			var container = Mobile.Application.Current.Container;
			_locSvc = container.Resolve<ILocationService>();
			_localizationMgr = container.Resolve<ILocalizationManager>();
		}

		protected override void OnRecreate(MasterDetailActivity previousInstance)
		{
			base.OnRecreate(previousInstance);
			// The orientation fragment retains its instance, so the same object is carried over
			// and still receives OnChangesCommitted.
			_orientationSetupFragment = ((SoftwareSetupActivity)previousInstance)._orientationSetupFragment;
		}

		protected override void LoadModel()
		{
			var container = EVTARA.FIT.FiberChek.Mobile.Application.Current.Container;
			_model = container.Resolve<SoftwareSetup>();
			// The resolved model is announced through the SoftwareSetupOpened event.
			container.Resolve<IEventScope>().GetRaisableEvent<ISetupGroup>(EventIDs.Window.SoftwareSetupOpened).RaiseEvent(_model);
		}

		protected override IList<MenuItem> CreateMenuItems()
		{
			var result = new List<MenuItem>
			{
				new MenuItem("Language".Localize(), 0, null),
			};

			if (!_isPhone)
			{
				result.Add(new MenuItem("Screen Orientation".Localize(), 0, null));
			}

			result.Add(new MenuItem("Microscope".Localize(), 0, null));
			result.Add(new MenuItem("Analysis Profiles".Localize(), 0, null));
			result.Add(new MenuItem("Archiving Options".Localize(), 0, null));

			result.Add(new MenuItem("User Info".Localize(), 0, null));
			result.Add(new MenuItem("Job Info".Localize(), 0, null));
			result.Add(new MenuItem("Test Info".Localize(), 0, null));
			result.Add(new MenuItem("StrataSync", 0, null));
			result.Add(new MenuItem("Troubleshooting".Localize(), 0, null));

			return result;

		}

		protected override Fragment NewFragmentForIndex(int index)
		{
			// List positions are mapped onto fixed cases. Phones lack Screen Orientation, so
			// positions past 0 move up one. Then anything past 4 moves up again, which leaves case
			// 5 unused. For example, User Info is position 4 on a phone, becomes 5 and then 6. On
			// a tablet it is position 5 and becomes 6.
			if (_isPhone && index > 0)
			{
				index++;
			}
			if (index > 4) //Skipped Item
				index++;
			switch (index)
			{
				case 0:
					return new LanguageSetupFragment(_localizationMgr);
				case 1:
					_orientationSetupFragment = new OrientationSetupFragment();
					return _orientationSetupFragment;
				case 2:
					return new MicroscopeSetupFragment(_model.Children.OfType<MicroscopeSetup>().Single());
				case 3:
					return new ProfilesSetupFragment(_model.Children.OfType<PCProfilesSetup>().Single());
				case 4:
					return new ReportOptionsFragment(_model.Children.OfType<ReportOptionsSetup>().Single());
				case 6:
					// FirstOrDefault picks the child whose Name key matches. With no match, the
					// fragment receives null.
					return new UserInfoSetupFragment(_model.Children.OfType<UserInfoSetup>().FirstOrDefault(s => s.Name.Key == "User Info"), _busyOverlay,_locSvc);
				case 7:
					return new JobInfoSetupFragment(_model.Children.OfType<UserInfoSetup>().FirstOrDefault(s => s.Name.Key == "Job Info"), _busyOverlay,_locSvc);
				case 8:
					return new TestInfoSetupFragment(_model.Children.OfType<JobInfoSetup>().FirstOrDefault(s => s.Name.Key == "Test Info"));
				case 9:
					return new StrataSyncSetupFragment(_model.Children.OfType<StrataSyncSetup2>().Single());
				case 10:
					return new TroubleshootingFragment();
				default:
					return new PlaceholderFragment(GetTagForIndex(index));
			}
		}

		protected override string MasterTitle { get { return "FiberChekMOBILE Setup".Localize(); } }

		protected override void OnCommittingChanges()
		{
			// The field is null until the orientation section has been opened, and in that case
			// there is nothing to report.
			if (_orientationSetupFragment != null)
				_orientationSetupFragment.OnChangesCommitted();
		}
	}
}
