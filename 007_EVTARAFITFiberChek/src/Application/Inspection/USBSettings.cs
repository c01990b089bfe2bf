/*
 * Setup page for an SCF microscope's USB connect mode. Load reads the device's mode once and
 * remembers it as the initial value. ConnectionMode holds the user's choice. CommitChanges sends
 * the mode to the device only when a value is set and it differs from the initial one.
 */
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.FiberChek.Diagnostics;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Applications.Events;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	public class USBSettings : SetupGroup
	{
		private SCFMicroscope _microscope;
		private USBConnectMode _initConnectionMode;
		private USBConnectMode? _connectionMode;

		public USBSettings (SCFMicroscope microscope, IEventScope eventScope, ILoggerFactory loggerFactory) : base ((LocalizedString)"USB Settings", eventScope, loggerFactory, MiscUtils.FullName (EventIDs.Window.DeviceSetupPreviewClosed), MiscUtils.FullName (EventIDs.Window.DeviceSetupClosed))
		{
			_microscope = microscope;

			IsLoaded = false;
		}

		public override void Load ()
		{
			if (IsLoaded) return;

			// The read runs through PseudoWaitHandle.RunAndWait, and the IsLoaded guard makes
			// later Load calls no-ops.
			PseudoWaitHandle.RunAndWait(() =>
				{
					_connectionMode = _microscope.DolphinDevHost.USBConnectMode;
					// If the device reports no mode, the initial mode keeps its default value.
					if (_connectionMode.HasValue) _initConnectionMode = _connectionMode.Value;
				}
			);

			NotifyPropertyChanged("ConnectionMode");
			
			IsLoaded = true;
		}

		public USBConnectMode? ConnectionMode {
			get { return _connectionMode; }
			set {
				if (_connectionMode != value) {
					_connectionMode = value;
					NotifyPropertyChanged("ConnectionMode");
				}
			}
		}

		public override void CommitChanges ()
		{
			// For example, if the device started in mode A and the user picks B, B is sent.
			// Picking A again or clearing the value sends nothing.
			if (_connectionMode.HasValue && _initConnectionMode != _connectionMode.Value) {
				_microscope.DolphinDevHost.SetUSBConnectMode (_connectionMode.Value);
			}
		}
	}
}
