/*
 * Wires a device settings screen to a DeviceSettingsSetup model: a date-time label, a sync button
 * and four spinners for auto-off and screensaver timeouts. The base class supplies the controls
 * and the _bindings list. BindViewToModel fills that list and then loads the model, and the
 * Supports properties pass the model's capability flags back to the base.
 */
using System;
using System.Linq;
using Android.Views;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Mobile.Setup.Device;
using EVTARA.FIT.FiberChek.Mobile.Utils;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.FiberChek.Mobile.Setup.Orca
{
	public class OrcaDeviceSettingsFragment : DeviceSettingsFragmentBase
	{
		DeviceSettingsSetup _model;
		IThreadMarshaller _tm;

		public OrcaDeviceSettingsFragment(DeviceSettingsSetup setup) : base(setup)
		{
			_model = setup;
			this._tm = ThreadMarshallerService.GetThreadMarshaller();
		}

		protected override void BindViewToModel(View view)
		{
			if (_model != null)
			{
				// One-way binding: the label follows the model's CurrentDateTime, and nothing
				// flows back from the view.
				this._bindings.Add(new TextViewBinding(_model, "CurrentDateTime", _dateTimeTxtView, PropertyBinderMode.ModelToView, true));
				_syncDateTimeBtn.Click += syncDateTimeBtn_Click;

				// All four spinners share one array holding every AutoOffTime value in order of
				// underlying value, so each offers the same choices.
				var values = typeof(AutoOffTime).GetEnumValues().Cast<AutoOffTime>().ToArray();
				// Each spinner needs two entries. The helper exposes the spinner's selection as
				// SelectedItem, and a two-way PropertyBinder links that to a model property
				// through the thread marshaller.
				var withBattSpinnerHelper = new SpinnerBindingHelper<AutoOffTime>(_autoOffOnBattSpinner, values);
				this._bindings.Add(withBattSpinnerHelper);
				this._bindings.Add(new PropertyBinder(_model, "AutoOffOnBattery", withBattSpinnerHelper, "SelectedItem", PropertyBinderMode.TwoWay, null, null, null, _tm));
				
				var withPowerSpinnerHelper = new SpinnerBindingHelper<AutoOffTime>(_autoOffOnPowerSpinner, values);
				this._bindings.Add(withPowerSpinnerHelper);
				this._bindings.Add(new PropertyBinder(_model, "AutoOffOnPower", withPowerSpinnerHelper, "SelectedItem", PropertyBinderMode.TwoWay, null, null, null, _tm));
				
				var withBattDimSpinner = new SpinnerBindingHelper<AutoOffTime>(_screenDimOnBattSpinner, values);
				this._bindings.Add(withBattDimSpinner);
				this._bindings.Add(new PropertyBinder(_model, "ScreensaverOnBattery", withBattDimSpinner, "SelectedItem", PropertyBinderMode.TwoWay, null, null, null, _tm));

				var withPowerDimSpinner = new SpinnerBindingHelper<AutoOffTime>(_screenDimOnPowerSpinner, values);
				this._bindings.Add(withPowerDimSpinner);
				this._bindings.Add(new PropertyBinder(_model, "ScreensaverOnPower", withPowerDimSpinner, "SelectedItem", PropertyBinderMode.TwoWay, null, null, null, _tm));

				// Load runs only after every binder is registered, so the binders are already
				// attached when it fills in the model's values.
				_model.Load();
			}
		}

		void syncDateTimeBtn_Click(object sender, EventArgs e)
		{
			_model.SyncDateTime.Execute();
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
