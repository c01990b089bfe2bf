/*
 * Binds the PACU power settings to the two auto-off spinners the base class provides, using the
 * same helper-and-binder pairing as the device settings screen but with no date-time or
 * screensaver controls. The Supports properties hand the model's capability flags back to the
 * base.
 */
using Android.Runtime;
using Android.Views;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application.PACU;
using EVTARA.FIT.FiberChek.Mobile.Setup.Device;
using EVTARA.FIT.FiberChek.Mobile.Utils;
using EVTARA.FIT.SmartClassFiber;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Mobile.Setup.Pacu
{
	public class PacuDeviceSettingsFragment : DeviceSettingsFragmentBase
	{
		private PowerSettingsSetup _model;
		private IThreadMarshaller _tm;

		public PacuDeviceSettingsFragment(PowerSettingsSetup setup)
			: base(setup)
		{
			_model = setup;
			this._tm = ThreadMarshallerService.GetThreadMarshaller();
		}

		protected override void BindViewToModel(View view)
		{
			if (_model != null)
			{
				// Both spinners share one array of every AutoOffTime value. Each gets a helper
				// that exposes SelectedItem and a two-way binder to the matching model property.
				var values = typeof(AutoOffTime).GetEnumValues().Cast<AutoOffTime>().ToArray();
				var withBattSpinnerHelper = new SpinnerBindingHelper<AutoOffTime>(_autoOffOnBattSpinner, values);
				this._bindings.Add(withBattSpinnerHelper);
				this._bindings.Add(new PropertyBinder(_model, "AutoOffOnBattery", withBattSpinnerHelper, "SelectedItem", PropertyBinderMode.TwoWay, null, null, null, _tm));

				var withPowerSpinnerHelper = new SpinnerBindingHelper<AutoOffTime>(_autoOffOnPowerSpinner, values);
				this._bindings.Add(withPowerSpinnerHelper);
				this._bindings.Add(new PropertyBinder(_model, "AutoOffOnPower", withPowerSpinnerHelper, "SelectedItem", PropertyBinderMode.TwoWay, null, null, null, _tm));

				// The model is loaded only after both binders are registered.
				_model.Load();
			}
		}

		protected override bool SupportsAutoOff
		{
			get { return _model.SupportsAutoOff; }
		}

		protected override bool SupportsDateTime
		{
			get { return _model.SupportsDateTime; }
		}

		protected override bool SupportsScreensaver
		{
			get { return _model.SupportsScreensaver; }
		}
	}
}  
