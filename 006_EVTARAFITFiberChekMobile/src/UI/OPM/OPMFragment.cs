/*
 * Shows the selected power meter. OnCreate resolves the meter manager from the application
 * container, and the view code relies on it, so OnCreate must run before OnCreateView.
 * OnCreateView binds the log button to a command on the manager and attaches the current meter,
 * which starts its readings. A change of the manager's SelectedOPM swaps the attached meter, and
 * changes to the meter's reading or wavelength refresh the texts; both are posted to the UI
 * thread. OnDestroyView undoes each step and stops the meter's readings.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Mobile.Utils;
using Unity;

namespace EVTARA.FIT.FiberChek.Mobile.UI.OPM
{
    /// <summary>
    /// The power meter tab: the selected meter's live reading and units, its wavelength (set through
    /// SetWavelengthDialog) and a button that logs the current reading. Title is the selected meter's name.
    /// </summary>
    public class OPMFragment : Fragment
    {
        private IOPMDeviceManager _opmManager;
        private IOPMDevice _device;
        private TextView _reading, _units;
        private Button _wavelengthBtn;
        private CommandBinding _logBinding;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _opmManager = Application.Current.Container.Resolve<IOPMDeviceManager>();
        }

        public string Title
        {
            // Falls back to the localized OPM text while the manager is not resolved or no meter
            // is selected.
            get { return _opmManager != null && _opmManager.SelectedOPM != null ? _opmManager.SelectedOPM.DisplayName : "OPM".Localize(); }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.OPMFragment, container, false);
            _reading = view.FindViewById<TextView>(Resource.Id.OPM_reading);
            _units = view.FindViewById<TextView>(Resource.Id.OPM_units);
            _wavelengthBtn = view.FindViewById<Button>(Resource.Id.OPM_wavelengthBtn);
            _wavelengthBtn.Click += wavelengthBtn_Click;
            var logBtn = view.FindViewById<Button>(Resource.Id.OPM_logBtn);
            logBtn.Text = "Log Reading".Localize();
            // The command is found by the path ReadingsLogger.LogCurrentReading on the manager.
            // The binding is kept so that OnDestroyView can dispose it.
            _logBinding = new CommandBinding(_opmManager, "ReadingsLogger.LogCurrentReading", logBtn, true);
            _opmManager.PropertyChanged += opmManager_PropertyChanged;
            SetDevice(_opmManager.SelectedOPM);
            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            _opmManager.PropertyChanged -= opmManager_PropertyChanged;
            SetDevice(null);
            _wavelengthBtn.Click -= wavelengthBtn_Click;
            _logBinding.Dispose();
        }

        /// <summary>
        /// The old meter is detached and its readings stopped before the new one is attached, so
        /// this fragment runs readings on at most one meter. StopReadings runs without a CanExecute
        /// check, while StartReadings runs only when it can execute. Passing null detaches the
        /// meter and clears the texts.
        /// </summary>
        private void SetDevice(IOPMDevice device)
        {
            if (_device != null)
            {
                _device.PropertyChanged -= device_PropertyChanged;
                _device.StopReadings.Execute();
            }
            _device = device;
            if (_device != null)
            {
                _device.PropertyChanged += device_PropertyChanged;
                if (_device.StartReadings.CanExecute)
                    _device.StartReadings.Execute();
            }
            UpdateViews();
        }

        private void UpdateViews()
        {
            // With no meter, or no reading yet, both texts are emptied.
            var reading = _device != null ? _device.CurrentFormattedReading : null;
            _reading.Text = reading != null ? reading.Reading : "";
            _units.Text = reading != null ? reading.Units : "";
            _wavelengthBtn.Enabled = _device != null;
            // For example, a meter with Wavelength 1310 in fixed mode shows "1310 nm". In auto
            // mode it shows Auto whatever Wavelength holds.
            _wavelengthBtn.Text = _device == null ? "Wavelength".Localize()
                : _device.IsAutoWavelengthMode ? "Auto" : _device.Wavelength.ToInvariantString() + " nm";
        }

        private void opmManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The swap is posted rather than run here because SetDevice touches views. The
            // _reading check skips it if no view has been created.
            if (e.PropertyName == "SelectedOPM")
                UIApp.BeginInvokeOnUIThread(() => { if (_reading != null) SetDevice(_opmManager.SelectedOPM); });
        }

        private void device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the three properties that UpdateViews shows trigger a refresh; other device
            // changes are ignored.
            switch (e.PropertyName)
            {
                case "CurrentFormattedReading":
                case "Wavelength":
                case "IsAutoWavelengthMode":
                    UIApp.BeginInvokeOnUIThread(UpdateViews);
                    break;
            }
        }

        private void wavelengthBtn_Click(object sender, EventArgs e)
        {
            // No dialog opens without a meter. UpdateViews also disables the button in that case.
            if (_device != null)
                new SetWavelengthDialog(_device).Show(this);
        }
    }
}
