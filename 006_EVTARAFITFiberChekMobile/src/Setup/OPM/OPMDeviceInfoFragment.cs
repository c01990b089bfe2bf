/*
 * Shows read-only details of one OPM device: localized labels, then the device's label in the
 * serial-number row when it is an IPowerChekDevice (otherwise a localized "NA"), its
 * SerialNumberString in the device-ID row, and its current firmware version.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.OPM;

namespace EVTARA.FIT.FiberChek.Mobile.Setup.OPM
{
    /// <summary>
    /// A plain Fragment rather than a SetupFragment, so it has no model or bindings to dispose.
    /// </summary>
    public class OPMDeviceInfoFragment : Fragment
    {
        private IOPMDevice _device;


        public OPMDeviceInfoFragment(IOPMDevice device)
        {
            _device = device;

            // Retaining the instance keeps it, and with it _device, across activity recreation.
            // This matters because the system could not rebuild the fragment through this
            // constructor, which takes an argument.
            RetainInstance = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflating with a null root means the layout parameters on the layout's root element
            // are not applied.
            var v = inflater.Inflate(Resource.Layout.opm_device_info_fragment, null);

            v.FindViewById<TextView>(Resource.Id.serialNumberLabelTxtView).Text = "Serial Number".Localize() + ":";
            v.FindViewById<TextView>(Resource.Id.opmDeviceIdLabelTxtView).Text = "Device ID".Localize() + ":";
            v.FindViewById<TextView>(Resource.Id.firmwareVersionLabelTxtView).Text = "Firmware Version".Localize() + ":";

            var serialNumberTxtView = v.FindViewById<TextView>(Resource.Id.serialNumberTxtView);
            var opmDeviceIdTxtView = v.FindViewById<TextView>(Resource.Id.opmDeviceIdTxtView);
            var firmwareVersionTxtView = v.FindViewById<TextView>(Resource.Id.firmwareVersionTxtView);

            // Only IPowerChekDevice exposes Label, so other device types show the placeholder.
            if (_device is IPowerChekDevice)
            {
                serialNumberTxtView.Text = ((IPowerChekDevice)_device).Label;
            }
            else
            {
                serialNumberTxtView.Text = "NA".Localize();
            }

            opmDeviceIdTxtView.Text = _device.SerialNumberString;
            firmwareVersionTxtView.Text = _device.CurrentFirmwareVersion.ToString();

            return v;
        }
    }
}
