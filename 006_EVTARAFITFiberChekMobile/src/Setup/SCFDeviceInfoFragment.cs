/*
 * Shows read-only device details (serial number, ID, hardware and firmware versions, battery level
 * and status) by binding model properties one-way to text views. The model is loaded once, at
 * construction. Each OnCreateView inflates a fresh layout, binds it and hides battery rows the
 * model reports as unsupported, and OnDestroyView disposes those bindings. Every binding gets the
 * thread marshaller captured in the constructor, so value updates go through it rather than being
 * written directly on whatever thread changed the model.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Mobile.UI;

namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
	public class SCFDeviceInfoFragment : SetupFragment
	{
		DeviceInfoSetup _model;
		TextView _serialNoTxtView, _devIDTxtView, _hardwareVerTxtView, _firmwareVerTxtView;
		TextView _battPercentTxtView, _battVoltsTxtView, _battStatusTxtView;
		TableRow _battInfoRow, _battStatusRow;
		IList<IDisposable> _bindings;
		/// <summary>
		/// Obtained on the thread that constructs the fragment and passed to every binding.
		/// </summary>
		IThreadMarshaller _tm;

		public SCFDeviceInfoFragment(DeviceInfoSetup model)
		:base(model)
		{
			_model = model;
			_bindings = new List<IDisposable>();

			_tm = EVTARA.FIT.DotNetCommons.Threading.ThreadMarshallerService.GetThreadMarshaller();
			// Runs in the constructor, not per view, so a retained fragment does not reload when
			// its view is rebuilt.
			_model.Load();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, 
			Bundle savedInstanceState)
		{
			// A new layout and new bindings are made on each call. Serial number and device ID are
			// bound without a converter; the other five values pass through ToStringConversion
			// before setting Text.
			View v = inflater.Inflate(Resource.Layout.SCFDeviceInfoFragment, container, false);
			//device serial number
			_serialNoTxtView = v.FindViewById<TextView>(Resource.Id.scfdev_ser_name);
			//device ID
			_devIDTxtView = v.FindViewById<TextView>(Resource.Id.scfdev_ser_val);
			//hardware version
			_hardwareVerTxtView = v.FindViewById<TextView>(Resource.Id.scfdev_hdwr_name);
			//firmware version
			_firmwareVerTxtView = v.FindViewById<TextView>(Resource.Id.scfdev_hdwr_val);
			//%battery
			_battPercentTxtView = v.FindViewById<TextView>(Resource.Id.scfdev_batt_name);
			//batter volts
			_battVoltsTxtView = v.FindViewById<TextView>(Resource.Id.scfdev_batt_val);
			//battery status
			_battStatusTxtView = v.FindViewById<TextView>(Resource.Id.scfdev_stat_val);
			//battery level row
			_battInfoRow = v.FindViewById<TableRow>(Resource.Id.scf_devinfo_stat_rw);
			//battery status row
			_battStatusRow = v.FindViewById<TableRow>(Resource.Id.scf_devinfo_batt_rw);
			//Device Serial Number
			_bindings.Add(
				new PropertyBinder(_model,"SerialNumber",_serialNoTxtView,"Text",PropertyBinderMode.OneWay,null,null,null,_tm)
			);
			//Device ID
			_bindings.Add(
				new PropertyBinder(_model,"DeviceID",_devIDTxtView,"Text",PropertyBinderMode.OneWay,null,null,null,_tm)
			);
			//Hardware Version
			_bindings.Add(
				new PropertyBinder(_model,"HardwareVersion",_hardwareVerTxtView,"Text",PropertyBinderMode.OneWay,ToStringConversion,null,null,_tm)
			);
			//Firmware Version
			_bindings.Add(
				new PropertyBinder(_model,"FirmwareVersion",_firmwareVerTxtView,"Text",PropertyBinderMode.OneWay,ToStringConversion,null,null,_tm)
			);
			//Battery Level %
			_bindings.Add(
				new PropertyBinder(_model,"BatteryLevelPercent",_battPercentTxtView,"Text",PropertyBinderMode.OneWay,ToStringConversion,null,null,_tm)
			);
			//Battery Level Volts
			_bindings.Add(
				new PropertyBinder(_model,"BatteryLevelVolts",_battVoltsTxtView,"Text",PropertyBinderMode.OneWay,ToStringConversion,null,null,_tm)
			);
			//Battery Status
			_bindings.Add(
				new PropertyBinder(_model,"BatteryStatus",_battStatusTxtView,"Text",PropertyBinderMode.OneWay,ToStringConversion,null,null,_tm)
			);

			// The rows are hidden rather than shown empty. Their bindings are still created and
			// keep updating the hidden text views.
			if (!_model.SupportsBatteryInfo)
			{
				_battInfoRow.Visibility = ViewStates.Gone;
			}

			if (!_model.SupportsBatteryStatus)
			{
				_battStatusRow.Visibility = ViewStates.Gone;
			}

			// These caption views are separate from the value views bound above and only receive
			// localized text.
			TextView serialNoTagTxtView = v.FindViewById<TextView>(Resource.Id.scfdev_ser_disp);
			TextView devIDTagTxtView = v.FindViewById<TextView>(Resource.Id.scfdev_id_disp);
			TextView hardwareVerTagTxtView = v.FindViewById<TextView>(Resource.Id.scfdev_hdwr_disp);
			TextView firmwareVerTagTxtView = v.FindViewById<TextView>(Resource.Id.scfdev_firm_val);
			TextView battPercentTagTxtView = v.FindViewById<TextView>(Resource.Id.scfdev_batt_disp);
			TextView battStatusTagTxtView = v.FindViewById<TextView>(Resource.Id.scfdev_batt_stat_val);

			// The colon is added after Localize, so translated captions do not need to include it.
			serialNoTagTxtView.Text = "Serial Number".Localize() + ":";
			devIDTagTxtView.Text = "Device ID".Localize() + ":";
			hardwareVerTagTxtView.Text = "Hardware Version".Localize() + ":";
			firmwareVerTagTxtView.Text = "Firmware Version".Localize() + ":";
			battPercentTagTxtView.Text = "Battery Level".Localize() + ":";
			battStatusTagTxtView.Text = "Battery Status".Localize() + ":";

			return v;
		}

		/// <summary>
		/// A static method whose shape fits the binder's converter argument. It turns any bound
		/// value into display text through MiscUtils.TryToString.
		/// </summary>
		private static string ToStringConversion (object obj)
		{
			return MiscUtils.TryToString (obj);
		}

		public override void OnDestroyView ()
		{
			base.OnDestroyView ();
			// Ends the bindings made for this layout before its views go away. The next
			// OnCreateView adds new ones.
			foreach (var binding in _bindings)
				binding.Dispose();
		}
	}
}
