/*
 * Builds the setup window for one microscope as a SetupGroup of child setup pages, resolving each
 * page from the Unity container with this microscope injected. It also watches the device
 * manager's list of available microscopes. If this microscope is removed, it shows a disconnect
 * error and closes without asking to save calibration changes. The subscription is made in the
 * constructor and removed in DoDispose, so the instance must be disposed to detach from the device
 * manager.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Diagnostics;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Logging;
using Unity;
using Unity.Resolution;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Applications.Events;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	public class MicDeviceSetup : SetupGroup, IDeviceSetup
	{
		private MicroscopeBase _microscope;
		private IUnityContainer _container;
		private IMicroscopeSelector _deviceMgr;
		private IMessageBoxService _msgBoxSvc;

		/// <summary>
		/// The window title is the localized "{N} Setup" pattern with the microscope's DisplayName
		/// filled in. The AvailableItems collection is cast to INotifyCollectionChanged, so a
		/// collection that does not implement that interface throws InvalidCastException here.
		/// </summary>
		public MicDeviceSetup (MicroscopeBase microscope, IMicroscopeSelector deviceMgr, IMessageBoxService msgBoxSvc, IUnityContainer container, IEventScope eventScope, ILoggerFactory loggerFactory) : base (
			new LocalizedString ("{N} Setup", microscope.DisplayName), eventScope, loggerFactory, MiscUtils.FullName (EventIDs.Window.DeviceSetupPreviewClosed), MiscUtils.FullName (EventIDs.Window.DeviceSetupClosed))
		{
			_microscope = microscope;
			_container = container;
			_deviceMgr = deviceMgr;
			_msgBoxSvc = msgBoxSvc;

			((INotifyCollectionChanged)_deviceMgr.AvailableItems).CollectionChanged += availableMics_CollectionChanged;

			// Child order sets page order. For SCF microscopes the pages are device info, firmware
			// update, NTSC (skipped when IsNoAnalogBufeo), USB (only when USB connect mode is
			// supported and the hardware type is known) and licensing. Every microscope gets the
			// calibrations page last.
			if (microscope is SCFMicroscope) {
				AddChild (container.Resolve<ORCA.DeviceInfoSetup> (new DependencyOverride<object> (microscope)));
				AddChild (container.Resolve< MicFirmwareUpdate> (new DependencyOverride< MicroscopeBase> (microscope)));

				if (!((SCFMicroscope)microscope).IsNoAnalogBufeo) {
					AddChild (container.Resolve<NTSCSetup> (new DependencyOverride<SCFMicroscope> ((SCFMicroscope)microscope)));
				}

				var dev = microscope.Cast<SCFMicroscope> () .DolphinDevHost;
				if (dev.IsUSBConnectModeSupported && dev.HardwareType != DolphinHardwareType.Unknown) {
					AddChild (container.Resolve<USBSettings> (new DependencyOverride<SCFMicroscope> ((SCFMicroscope)microscope)));
				}

				AddChild (container.Resolve<LicensingSetup>(new DependencyOverride<SCFMicroscope> ((SCFMicroscope)microscope)));
			}

			// Two overrides are passed: the page title "Optical Settings" and the microscope being
			// set up.
			AddChild (container.Resolve<CalibrationsSetup> (new DependencyOverride<LocalizedString> (new LocalizedString ("Optical Settings")), new DependencyOverride<MicroscopeBase> (microscope)));
		}

		/// <summary>
		/// Only a Remove action whose OldItems contains this exact microscope triggers the close.
		/// Reset, Replace and removals of other devices are ignored.
		/// </summary>
		private void availableMics_CollectionChanged (object sender, NotifyCollectionChangedEventArgs e)
		{
			// The microscope being inspected is no longer available (e.g. unplugged)
			//  - Show an error
			//  - Close this window
			if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null && e.OldItems.Contains (_microscope)) {
				_msgBoxSvc.Show ("ErrorCode.DeviceDisconnected".Localize (FCProAppInfo.AppName), MessageBoxResponse.OK, MessageBoxType.Error);
				// Close the preview window without prompting for saving changes to calibration
				//  since the device was disconnected and been changed, and is no longer available to take the image.
				Close.Execute (false);
			}
		}

		// Microscope instance being edited (DO NOT set to null without first calling Dispose().
		public MicroscopeBase Device {
			get { return _microscope; }
		}

		public string DeviceName {
			get { return _microscope.ShortName; }
		}

		public override void CommitChanges ()
		{
		}

		/// <summary>
		/// Detaching the handler stops the device manager's collection from keeping this setup
		/// alive through its event. Nulling _deviceMgr makes a second dispose a no-op.
		/// </summary>
		protected override void DoDispose ()
		{
			if (_deviceMgr != null) {
				((INotifyCollectionChanged)_deviceMgr.AvailableItems).CollectionChanged -= availableMics_CollectionChanged;
				_deviceMgr = null;
			}
		}
	}
}
