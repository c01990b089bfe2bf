/*
 * Shows a microscope's stored NTSC fiber settings and lets the user overwrite them from the
 * selected profile and calibration. Microscope PropertyChanged events whose names start with
 * "NTSC" are forwarded with the "NTSC_" prefix removed, so a view bound to FiberKind or
 * CladdingDiameter refreshes when the device changes. CommitChanges writes nothing: Apply sets the
 * microscope properties directly. DoDispose removes the PropertyChanged subscription added in the
 * constructor.
 */
using System;
using System.ComponentModel;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Logging;
using Unity;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Profiles;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	public class NTSCSetup : SetupGroup
	{
		private SCFMicroscope _microscope;
		private IUnityContainer _container;
		private IMPCSelector _mpcSelector;
		private CATActionCommand _applyCmd;

		public NTSCSetup (SCFMicroscope microscope, IMPCSelector mpcSelector, IUnityContainer container, IEventScope eventScope, ILoggerFactory loggerFactory)
			: base ((LocalizedString)"NTSC Settings", eventScope, loggerFactory, MiscUtils.FullName (EventIDs.Window.DeviceSetupPreviewClosed), MiscUtils.FullName (EventIDs.Window.DeviceSetupClosed))
		{
			_microscope = microscope;
			_microscope.PropertyChanged += microscope_PropertyChanged;
			_container = container;
			_mpcSelector = mpcSelector;
			_applyCmd = new CATActionCommand (this, "Apply", ApplyImpl, loggerFactory.CreateLogger ("NTSCSetup.Command"));
			// Whether Apply can run is computed once here from the selection at construction time.
			_applyCmd.CanExecuteStrategy.BaseValue = _mpcSelector != null && _mpcSelector.SelectedProfile != null && _mpcSelector.SelectedCalibration != null;
		}

		private void microscope_PropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.StartsWith ("NTSC")) {
				// For example, NTSC_CladdingDiameter is raised as CladdingDiameter, matching the
				// property below.
				NotifyPropertyChanged(e.PropertyName.Replace ("NTSC_", ""));
			}
		}

		private void ApplyImpl ()
		{
			// The selection is checked again because it can change after the can-execute value was
			// fixed.
			if (_mpcSelector.SelectedProfile != null && _mpcSelector.SelectedCalibration != null) {
				_microscope.NTSC_FiberKind = _mpcSelector.SelectedProfile.FiberType.GetName ().ToUpperInvariant ();
				_microscope.NTSC_CladdingDiameter = _mpcSelector.SelectedProfile.CladdingDiameter;
				// The calibration's microns per pixel is doubled, so 0.25 is stored as 0.5.
				_microscope.NTSC_MPP = _mpcSelector.SelectedCalibration.MicronsPerPixel * 2;
			}
		}

		public ICATCommand Apply {
			get { return _applyCmd; }
		}

		public string FiberKind {
			get {
				return _microscope.NTSC_FiberKind;
			}
		}

		public double CladdingDiameter {
			get {
				return _microscope.NTSC_CladdingDiameter;
			}
		}

		public override void CommitChanges ()
		{
		}

		protected override void DoDispose ()
		{
			_microscope.PropertyChanged -= microscope_PropertyChanged;
		}
	}
}
