/*
 * A master-detail setup screen for an OPM device with two menu entries, Device Information and
 * General. LoadModel fetches the DeviceSetup from UIApp's temporary references using the integer
 * "TempRefKey" extra and takes its name as the master title. OnRecreate copies the model and title
 * from the previous instance instead. NewFragmentForIndex maps menu positions to fragments, so its
 * cases must follow the order used in CreateMenuItems.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using System.Linq;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Mobile.Utils;

namespace EVTARA.FIT.FiberChek.Mobile.Setup.OPM
{
    [Activity(WindowSoftInputMode = SoftInput.AdjustPan)]
    public class OPMDeviceSetupActivity : SetupActivity
    {
        private DeviceSetup _deviceSetup;
        private GeneralSetup _generalSetup;
        private String _masterTitle;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected override bool ShouldLoadModelInBackground { get { return false; } }

        protected override void OnRecreate(UI.MasterDetailActivity previousInstance)
        {
            base.OnRecreate(previousInstance);

            // The model and title are taken from the earlier instance instead of repeating
            // LoadModel's lookup.
            var other = (OPMDeviceSetupActivity)previousInstance;
            // The base _model and the typed _deviceSetup are assigned together, so both refer to
            // the same object.
            _model = _deviceSetup = other._deviceSetup;
            _masterTitle = other._masterTitle;
        }

        protected override string MasterTitle { get { return _masterTitle; } }

        protected override IList<MenuItem> CreateMenuItems()
        {
            // List order fixes the indexes: 0 opens device information and 1 opens general setup.
            var items = new List<MenuItem>()
            {
                new MenuItem("Device Information".Localize(), 0, null),
                new MenuItem("General".Localize(), 0, null)
            };

            return items;     
        }

        protected override void LoadModel()
        {
            var key = Intent.Extras.GetInt("TempRefKey");
            // If the reference is missing or is not a DeviceSetup, the "as" cast yields null and
            // the title is left unset.
            _model = _deviceSetup = UIApp.GetTempRef(key) as DeviceSetup;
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
                    return new OPMDeviceInfoFragment(_deviceSetup.Device);
                case 1:
                    // Single throws unless the device setup has exactly one GeneralSetup child.
                    return new OPMGeneralSetupFragment(_deviceSetup.Children.OfType<GeneralSetup>().Single());
                default:
                    // Any index past the two menu entries gets a placeholder fragment.
                    return new PlaceholderFragment(GetTagForIndex(index));
            }
        }

        protected override void OnCommittingChanges()
        {
            // Shows the busy overlay as changes begin committing; OnChangesCommitted below does
            // nothing.
            _busyOverlay.Show();
        }

        protected override void OnChangesCommitted()
        {
        }
    }
}
