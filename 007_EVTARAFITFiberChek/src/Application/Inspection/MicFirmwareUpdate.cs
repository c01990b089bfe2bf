/*
 * Runs a microscope firmware upgrade off the UI thread and reports it through the
 * CommonFirmwareUpdateModel base. The constructor seeds the latest and current firmware versions
 * from the device. UpdateFirmwareImpl queues the work on the thread pool, and any exception is
 * rethrown as a ThreadException through the thread marshaller captured at construction. The
 * background step shows a busy notice and raises Status_Started. It then clears stored focus
 * limits on older SCF devices, upgrades, and logs an analytics event. Finally it raises
 * Status_Finished, closes the parent and resets the device when the upgrade succeeded, and rereads
 * the current firmware.
 */
using System;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	public class MicFirmwareUpdate : CommonFirmwareUpdateModel
	{
		/// <summary>
		/// Status strings passed to RaiseStatusUpdate, one before the upgrade work and one in the
		/// finally block.
		/// </summary>
		public const string Status_Started  = "Status_Started";
		public const string Status_Finished = "Status_Finished";

		MicroscopeBase _microscope;
		IThreadMarshaller _threadMarshaller;
		IMicroscopeSelector _micSelector;

		public MicFirmwareUpdate (MicroscopeBase device, IEventScope eventScope, IMessageBoxService msgBoxSvc, IMicroscopeSelector micSelector, INotificationService noteSvc, ILoggerFactory loggerFactory) : base (eventScope, msgBoxSvc, noteSvc, loggerFactory, device.ConnectionType) 
		{
			_microscope = device;
			_micSelector = micSelector;

			LatestAvailableVersion = _microscope.NewFirmware;
			_curFirmwareVerProp.Value = _microscope.CurrentFirmware;

			_threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();
		}

		protected override void UpdateFirmwareImpl()
		{
			System.Threading.ThreadPool.QueueUserWorkItem((o) =>
				{
					try {
						UpdateFirmwareBackground();
					}
					catch (Exception e) {
						// Rethrowing through the marshaller moves the failure off the pool thread
						// and onto the marshaller's thread, wrapped so the original exception is
						// kept inside.
						_threadMarshaller.InvokeAsync(() =>
							{
								throw new ThreadException(e);
							});
					}
				});
		}

		private void UpdateFirmwareBackground()
		{
			Logger.Debug ("Update firmware started");
			var busy = _noteSvc.PostBusyItem ("MicFirmwareUpdate.UpdatingFirmware");
			RaiseStatusUpdate (Status_Started);

			// Starting from OperationFailed means an exception from UpgradeFirmware leaves the
			// result failed, so the finally block skips closing and resetting.
			UpdateResult = FirmwareResult.OperationFailed;
			ResetFocusLimits();
			try {
				var success = _microscope.UpgradeFirmware ();
				if (success) {
					UpdateResult = FirmwareResult.Success;
				}

				Logger.Debug ("Update Firmware result: {0}", UpdateResult);

				var details = new System.Collections.Generic.Dictionary<string, string> ();
				details.Add ("mic", _microscope.FullName);
				// "NA" is reported when the device's firmware version is unknown.
				details.Add ("v0", (DeviceFirmwareVersion != null) ? DeviceFirmwareVersion.ToString () : "NA");
				details.Add ("v1", LatestAvailableVersion.ToString ());
				details.Add ("sno", _microscope.SerialNumber);
				string label;
				// The label entry is added only when GetLabel reports success.
				if (_microscope is SCFMicroscope && (_microscope as SCFMicroscope).DolphinDevHost.GetLabel (out label, 500)) {
					details.Add ("lbl", label);
				}
				details.Add ("res", success.ToString ());
				ActivityMonitor.Instance.TrackEvent ("Device Setup", "Microscope Update Firmware", details);
			}
			finally {
				busy.Dismiss ();
				RaiseStatusUpdate (Status_Finished);
				// The parent window is closed before the SCF device is reset.
				if ((FirmwareResult)UpdateResult == FirmwareResult.Success) {
					Parent.Close.ExecuteNow (false);
					Logger.Debug ("Resetting Device...");
					if (_microscope is SCFMicroscope) {
						(_microscope as SCFMicroscope).Reset ();
					}
				}
			}

			// Reached only when no exception escaped the try block.
			_curFirmwareVerProp.Value = _microscope.CurrentFirmware;
		}

		/// <summary>
		/// Only SCF devices without 1.7 focus support are changed. For those, it sends 20 commands,
		/// MINFOCUS 0 and NOMINALFOCUS 0 for indices 0 to 9, for example "CAL 3 MINFOCUS 0".
		/// </summary>
		private void ResetFocusLimits()
		{
			var scf = _microscope as SCFMicroscope;
			if (scf == null)
				return;

			if (scf.Supports1Dot7Focus) {
				return;
			}

			for (int i = 0; i < 10; ++i) {
				scf.DolphinDevHost.SendCommand(string.Format("CAL {0} MINFOCUS {1}", i, 0));
				scf.DolphinDevHost.SendCommand(string.Format("CAL {0} NOMINALFOCUS {1}", i, 0));
			}
		}

		/// <summary>
		/// Does nothing, so an upgrade that has started runs to completion.
		/// </summary>
		public override void CancelUpdate()
		{
		}
	}
}
