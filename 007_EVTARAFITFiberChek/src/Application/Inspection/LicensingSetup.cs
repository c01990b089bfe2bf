using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	/// <summary>
	/// The licensing page of an SCF microscope: which of its features (digital video, pass/fail analysis,
	/// FiberChek MOBILE) the device reports licensed. An activation code goes to the device, which decides;
	/// the page only shows what the device then reports.
	/// </summary>
	public class LicensingSetup : SetupGroup
	{
		private SCFMicroscope _microscope;

		public LicensingSetup (SCFMicroscope microscope, IEventScope eventScope, ILoggerFactory loggerFactory)
			: base ((LocalizedString)"Licensing", eventScope, loggerFactory, MiscUtils.FullName (EventIDs.Window.DeviceSetupPreviewClosed), MiscUtils.FullName (EventIDs.Window.DeviceSetupClosed))
		{
			_microscope = microscope;
			IsTantor = microscope.DolphinDevHost.HardwareType == DolphinHardwareType.FiberChek;
			IsSidewinder = microscope.DolphinDevHost.HardwareType == DolphinHardwareType.Sidewinder;
		}

		public bool IsTantor { get; private set; }
		public bool IsSidewinder { get; private set; }
		public string SerialNoLabel { get; private set; }
		public bool IsVideoEnabled { get; private set; }
		public bool IsPassFailEnabled { get; private set; }
		public bool IsFCMobileEnabled { get; private set; }

		/// <summary>
		/// True when the device answers for its FiberChek MOBILE licence; older firmware cannot take the code.
		/// </summary>
		public bool CanEnableFCMobile { get; private set; }

		public override void Load ()
		{
			if (IsLoaded)
				return;
			IsLoading = true;
			SerialNoLabel = _microscope.Label;
			IsVideoEnabled = _microscope.IsUSBVideoEnabled;
			IsPassFailEnabled = _microscope.IsPassFailEnabled;
			bool fcmEnabled;
			CanEnableFCMobile = _microscope.GetFCMobileEnabled (out fcmEnabled);
			IsFCMobileEnabled = fcmEnabled;
			IsLoading = false;
			IsLoaded = true;
		}

		/// <summary>
		/// Sends the activation code to the device; true when the device then reports FiberChek MOBILE licensed.
		/// </summary>
		public bool UnlockFCMobile (string code)
		{
			IsFCMobileEnabled = _microscope.EnableFCMobile (code);
			NotifyPropertyChanged ("IsFCMobileEnabled");
			return IsFCMobileEnabled;
		}

		public override void CommitChanges ()
		{
		}
	}
}
