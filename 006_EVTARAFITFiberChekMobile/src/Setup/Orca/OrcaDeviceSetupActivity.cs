/*
 * A master-detail setup screen for an Orca device. Its menu lists device information, device
 * settings, optical settings, licensing and user info, plus a Firmware entry that appears only
 * when the device name contains "sidewinder" in any letter case. LoadModel fetches the DeviceSetup
 * by the "TempRefKey" extra and sets the title and the Sidewinder flag, inserting Firmware if
 * needed; OnRecreate copies these values from the previous instance. When Firmware is absent,
 * NewFragmentForIndex shifts menu positions, so its cases always follow the full layout with
 * Firmware at index 2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Content;
using System.Collections.ObjectModel;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Mobile.Utils;

namespace EVTARA.FIT.FiberChek.Mobile.Setup.Orca
{
    [Activity(WindowSoftInputMode = SoftInput.AdjustPan)]
    public class OrcaDeviceSetupActivity : SetupActivity
    {
        private DeviceSetup _deviceSetup;
        private String _masterTitle;
        private bool _isSidewinder;
        /// <summary>
        /// This single instance is kept so that LoadModel's Contains and Insert act on the same
        /// object CreateMenuItems may have added.
        /// </summary>
        private MenuItem _firwareMenuItem;
        /// <summary>
        /// An ObservableCollection raises a change notification when LoadModel inserts into it.
        /// </summary>
        private ObservableCollection<MenuItem> _menuItems;
                                                                                       
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected override bool ShouldLoadModelInBackground { get {return false;}}


        protected override void OnRecreate(UI.MasterDetailActivity previousInstance)
        {
            base.OnRecreate(previousInstance);

            var other = (OrcaDeviceSetupActivity)previousInstance;
            _model = _deviceSetup = other._deviceSetup;
            _masterTitle = other._masterTitle;
            // The flag is copied along with the title, so the menu and the index mapping use the
            // same value as before.
            _isSidewinder = other._isSidewinder;
        }

        protected override string MasterTitle {get {return _masterTitle;}}


        protected override IList<MenuItem> CreateMenuItems()
        {
            _menuItems = new ObservableCollection<MenuItem>();
            _menuItems.Add(new MenuItem("Device Information".Localize(), 0, null));
            _menuItems.Add(new MenuItem("Device Settings".Localize(), 0, null));

            //"Firmware" menu item is not shown until it's known that the inspector is a Sidewinder.
            //Since the inspector (OrcaDeviceSetupActivity instance) can be recreated before its model has been loaded
            //later in LoadModel() (in a background thread), the "Firmware" menu item will then show if needed.
            _firwareMenuItem = new MenuItem("Firmware".Localize(), 0, null);
            if (_isSidewinder)
            {
                _menuItems.Add(_firwareMenuItem);
            }

            // These entries follow Firmware's slot, so their indexes depend on whether Firmware is
            // present.
            _menuItems.Add(new MenuItem("Optical Settings".Localize(), 0, null));
            _menuItems.Add(new MenuItem("Licensing".Localize(), 0, null));
            _menuItems.Add(new MenuItem("User Info".Localize(), 0, null));
            return _menuItems;

        }

        protected override void LoadModel()
        {
            var key = Intent.Extras.GetInt("TempRefKey");
            _model = _deviceSetup = UIApp.GetTempRef(key) as DeviceSetup;
            if (_deviceSetup != null)
            {
                _masterTitle = _deviceSetup.Name.Value;
            }

            //If this inspector is a Sidewinder, show it's firmware.
            if (_masterTitle != null)
            {
                // The match ignores case: "SideWinder" and "SIDEWINDER" both set the flag, while a
                // null title leaves it unchanged.
                _isSidewinder = _masterTitle.ToLowerInvariant().Contains("sidewinder");
            }
            // The Contains check avoids a second copy of Firmware. Index 2 places it right after
            // Device Settings.
            if (_isSidewinder && !_menuItems.Contains(_firwareMenuItem))
            {
                _menuItems.Insert(2, _firwareMenuItem);
            }
        }

        protected override Fragment NewFragmentForIndex(int index)
        {
            // Example: on a non-Sidewinder device, menu position 2 (Optical Settings) becomes 3,
            // which opens CalibrationsSetupFragment.
            if (!_isSidewinder && index > 1)
            {
                //Since "Firmware" menu item is hidden, need to adjust the list index.
                index++;
            }

            switch (index)
            {
                case 0:
                    // Each Single call requires exactly one child of that type and throws
                    // otherwise.
                    return new SCFDeviceInfoFragment(_deviceSetup.Children.OfType<DeviceInfoSetup>().Single());
                case 1:
                    return new OrcaDeviceSettingsFragment(_deviceSetup.Children.OfType<DeviceSettingsSetup>().Single());
                case 2:
                    // After the shift above, only a Sidewinder device reaches index 2.
                    return new SidewinderFirmwareUpdateFragment(_deviceSetup.Children.OfType<CommonFirmwareUpdateModel>().Single());
                case 3:
                    return new CalibrationsSetupFragment(_deviceSetup.Children.OfType<CalibrationsSetup>().Single());
                case 4:
                    return new LicensingFragment(_deviceSetup.Children.OfType<LicensingSetup>().Single());
                case 5:
                    return new DeviceUserInfoFragment(_deviceSetup.Children.OfType<DeviceUserInfoSetup>().Single());
                default:
                    return new PlaceholderFragment(GetTagForIndex(index));
            }
        }

        protected override void OnCommittingChanges()
        {
            // Shows the busy overlay as changes begin committing; OnChangesCommitted does nothing.
            _busyOverlay.Show();
        }

        protected override void OnChangesCommitted()
        {

        }
    }
}
