/*
 * Hosts a master-detail setup screen for one MicDeviceSetup, whose child setup models each back
 * one detail fragment. The model is fetched synchronously in LoadModel, using a
 * temporary-reference id passed in the intent extras. On recreation it is copied from the previous
 * activity instance instead. CreateMenuItems builds the menu list and sets _hasUSBSettings.
 * NewFragmentForIndex reads that flag to map a menu position to a fragment, so it relies on
 * CreateMenuItems having run first.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Mobile.UI;
using System.Linq;
using EVTARA.FIT.FiberChek.Mobile.Utils;

namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
    [Activity(WindowSoftInputMode = SoftInput.AdjustPan)]
    public class MicDeviceSetupActivity : SetupActivity
    {
        private MicDeviceSetup _deviceSetup;
        private string _masterTitle;
        /// <summary>
        /// Starts true but is set to false in CreateMenuItems; it decides both whether the USB menu
        /// entry exists and how menu positions map to fragments.
        /// </summary>
        private bool _hasUSBSettings = true;

        protected override void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Reports to the base class that this activity's model is not to be loaded on a background
        /// thread.
        /// </summary>
        protected override bool ShouldLoadModelInBackground
        {
            get { return false; }
        }

        protected override void OnRecreate(MasterDetailActivity previousInstance)
        {
            base.OnRecreate(previousInstance);

            // The model and title are taken from the old instance rather than loaded again, so
            // both instances share the same MicDeviceSetup object.
            var deviceActivity = (MicDeviceSetupActivity)previousInstance;
            _model = _deviceSetup = deviceActivity._deviceSetup;
            _masterTitle = deviceActivity._masterTitle;
        }

        protected override string MasterTitle
        {
            get { return _masterTitle; }
        }

        protected override IList<MenuItem> CreateMenuItems()
        {
            var items = new List<MenuItem>();
            // With this false, the menu is: Device Information (0), Firmware (1), Optical Settings
            // (2), Licensing (3), NTSC Settings (4).
            _hasUSBSettings = false;
                items.Add(new MenuItem("Device Information".Localize()));
                items.Add(new MenuItem("Firmware".Localize()));
                items.Add(new MenuItem("Optical Settings".Localize()));

                if (_hasUSBSettings)
                {
                    items.Add(new MenuItem("USB Settings".Localize()));
                }
                items.Add(new MenuItem("Licensing".Localize()));
            // The localized label loses its trailing colon so the menu entry reads without one.
            items.Add(new MenuItem("NTSC Settings:".Localize().TrimEnd(':')));
            return items;
        }

        protected override void LoadModel()
        {
            var tempRef = Intent.Extras.GetInt("TempRefKey");
            // An `as` cast: if the temporary reference is not a MicDeviceSetup, _deviceSetup is
            // null and _masterTitle stays unset.
            _model = _deviceSetup = UIApp.GetTempRef(tempRef) as MicDeviceSetup;
            if (_deviceSetup != null)
            {
                _masterTitle = _deviceSetup.Name.Value;
            }
        }

        protected override Fragment NewFragmentForIndex(int index)
        {
                // USB Settings are missing from Non-USB Power Meters
                if (!_hasUSBSettings && index >= 3)
                {
                    // Skips the USB case. For example, menu position 3 (Licensing) becomes case 4,
                    // and position 4 (NTSC Settings) becomes case 5.
                    index++;
                }

                switch (index)
                {

                    case 0:
                        // Each case calls Single() on the children of the required type, which
                        // throws unless exactly one such child exists.
                        return new SCFDeviceInfoFragment(_deviceSetup.Children.OfType<DeviceInfoSetup>().Single());
                    case 1:
                        return new CommonFirmwareUpdateFragment(_deviceSetup.Children.OfType<CommonFirmwareUpdateModel>().Single());
                    case 2:
                        return new CalibrationsSetupFragment(_deviceSetup.Children.OfType<CalibrationsSetup>().Single());
                    case 3:
                        return new USBSettingsFragment(_deviceSetup.Children.OfType<USBSettings>().Single());
                    case 4:
                        return new LicensingFragment(_deviceSetup.Children.OfType<LicensingSetup>().Single());
                    case 5:
                        return new NTSCSetupFragment(_deviceSetup.Children.OfType<NTSCSetup>().Single());
                    default:
                        // Any index past the known cases gets a placeholder tagged with the name
                        // for that index.
                        return new PlaceholderFragment(GetTagForIndex(index));
                }
        }

        protected override void OnCommittingChanges()
        {
            // Shows the busy overlay while changes are being committed.
            _busyOverlay.Show();
        }

        protected override void OnChangesCommitted()
        {
        }
    }
}
