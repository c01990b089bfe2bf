/*
 * Runs the calibrations setup page for one microscope. The constructor loads the microscope's
 * calibrations into a two-list chooser, in which the right list holds the active ones and the left
 * list the inactive ones. It then builds the commands that create, duplicate, edit, delete, import
 * and export calibrations, and that add or remove a per-microscope password. New, duplicate and
 * edit save through the helper at once. Delete, import and password changes only set a pending
 * flag, and CommitChanges later writes them to the helper and to FCProCore.DB. Most changing
 * commands call DoPasswordVerify first, and most commands report an analytics event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Calibrations;
using Unity;
using Unity.Resolution;
using System.Xml;
using System.Xml.Linq;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Logging;
using System.Linq;
using System.IO;
using EVTARA.FIT.FiberChek.Database;
using System.Text.RegularExpressions;
using EVTARA.FIT.FiberChek.Application.Setup;
using System.Globalization;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.Inspection {
	/// <summary>
	/// Class defines the logic for set up group "Calibrations" for FiberChek Pro application.
	/// </summary>
	public class CalibrationsSetup : SetupGroup, EVTARA.FIT.FiberChek.Application.Inspection.ICalibrationsSetup, IDataErrorInfo {
		#region Construction, Initialization, and Teardown

		/// <summary>
		/// Constructor used when loading actual calibrations
		/// </summary>
		public CalibrationsSetup(MicroscopeBase microscope, ICalibrationChooser chooser, LocalizedString name, IUnityContainer container, IMessageBoxServiceEx msgBoxSvc, IRuntimePropertyScope runtimeProperties, INotificationService noteSvc,
            IEventScope eventSvc, ILoggerFactory loggerFactory)
			: base(name, eventSvc, loggerFactory, MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed), MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed)) {

			// A null factory is swapped for a no-op one so that CommandLogger can always be
			// created; the base constructor has already received the original argument.
			if (loggerFactory == null)
				loggerFactory = new NullLoggerFactory();
			CommandLogger = loggerFactory.CreateLogger("CalibrationSetup.Command");

			_microscope = microscope;
			_container = container;
			_calibrationChooser = chooser;
			_messageBoxSvc = msgBoxSvc;
			_runtimeProperties = runtimeProperties;
			// SelectedCalibration only forwards the chooser's SelectedItem, so a change there is
			// raised again under the forwarding name so that bindings to it refresh.
			_calibrationChooser.PropertyChanged += (o, e) => {
				if (e.PropertyName == "SelectedItem")
					NotifyPropertyChanged("SelectedCalibration");
			};
			_noteSvc = noteSvc;
			// The busy item covers loading the helper and filling the chooser; the finally block
			// dismisses it even if either step throws.
			BusyItem busyItem = _noteSvc.PostBusyItem("CalibrationsSetup.RebuildCollections");
			try {
				_calibrationMgmntHelper = new CalibrationManagementHelper(microscope);
				_calibrationChooser.RebuildCollections(_calibrationMgmntHelper.Calibrations.AsNonDeferred());
			} finally {
				busyItem.Dismiss();
			}
			// The stored hash is read only when the database reports a password; otherwise
			// _passwordHash stays null, which DoPasswordVerify and CommitChanges treat as
			// unprotected.
			if (FCProCore.DB.HasCalibrationsPassword(microscope.FullName))
				_passwordHash = FCProCore.DB.GetCalibrationsPasswordHash(microscope.FullName);
			// Each command wraps its private Impl method under a name and logs through
			// CommandLogger; the public ICATCommand properties return these instances.
			_newCalibrationCmd = new CATActionCommand(this, "NewCalibration", NewCalibrationImpl, CommandLogger);
			_duplicateCalibrationCmd = new CATActionCommand(this, "DuplicateCalibration", DuplicateCalibrationImpl, CommandLogger);
			_editCalibrationCmd = new CATActionCommand(this, "EditCalibration", EditCalibrationImpl, CommandLogger);
			_deleteCalibrationCmd = new CATActionCommand(this, "DeleteCalibration", DeleteCalibrationImpl, CommandLogger);
			_addPasswordCmd = new CATActionCommand(this, "AddPasswordProtection", AddPasswordProtectionImpl, CommandLogger);
			_removePasswordCmd = new CATActionCommand(this, "RemovePasswordProtection", RemovePasswordProtectionImpl, CommandLogger);
			_exportCalibrationsCmd = new CATActionCommand(this, "ExportCalibrations", ExportCalibrationsImpl, CommandLogger);
			_importCalibrationsCmd = new CATActionCommand(this, "ImportCalibrations", ImportCalibrationsImpl, CommandLogger);

			// One evaluator is shared by duplicate, edit and delete, so all three are enabled only
			// while a calibration is selected and are re-evaluated whenever the chooser's
			// SelectedItem changes.
			PropertyEvaluator<bool> eval = new PropertyEvaluator<bool>();

			eval.EvaluateFunction = () => SelectedCalibration != null;
			eval.AddPropertyTrigger(_calibrationChooser, "SelectedItem");
			_duplicateCalibrationCmd.ConfigureCanExecuteStrategy(eval);
			_editCalibrationCmd.ConfigureCanExecuteStrategy(eval);
			_deleteCalibrationCmd.ConfigureCanExecuteStrategy(eval);

			eval = new PropertyEvaluator<bool>();

			// Add and remove password get opposite conditions on IsPasswordProtected, so at most
			// one of them is enabled at a time; both re-evaluate when this object raises that
			// property.
			eval.EvaluateFunction = () => !IsPasswordProtected;
			eval.AddPropertyTrigger(this, "IsPasswordProtected");
			_addPasswordCmd.ConfigureCanExecuteStrategy(eval);

			eval = new PropertyEvaluator<bool>();

			eval.EvaluateFunction = () => IsPasswordProtected;
			eval.AddPropertyTrigger(this, "IsPasswordProtected");
			_removePasswordCmd.ConfigureCanExecuteStrategy(eval);

			// For USB-connected microscopes, a strategy with BaseValue false is added to the new,
			// duplicate and edit commands only; delete, import, export and the password commands
			// get no such strategy.
			if (microscope.ConnectionType == EVTARA.FIT.Communication.ConnectionType.USB) {
				_falseCanExecStgy = new CanExecuteStrategy { BaseValue = false };
				_newCalibrationCmd.CanExecuteStrategy.Add(_falseCanExecStgy);
				_duplicateCalibrationCmd.CanExecuteStrategy.Add(_falseCanExecStgy);
				_editCalibrationCmd.CanExecuteStrategy.Add(_falseCanExecStgy);
			}

            // try to match up MPC calibration with calibration in DB
            IMPCSelector mpcSelector = _container.TryResolve<IMPCSelector>();
            // The preselection runs only when an IMPCSelector is registered and has a selection.
            // It searches the right list by exact name, and without a match the chooser's
            // selection is left as it is.
            if (mpcSelector != null && mpcSelector.SelectedCalibration != null) {
                Calibration mpcCal = _calibrationChooser.RightItems.Where(c => c.Name == mpcSelector.SelectedCalibration.Name).FirstOrDefault();
                if (mpcCal != null) {
                    _calibrationChooser.RightSelectedItem = mpcCal;
                }
            }
		}
		#endregion // Construction, Initialization, and Teardown

		#region EVTARA.FIT.FiberChek.Application.Inspection.ICalibrationsSetup Members

		/// <summary>
		/// Null when nothing is selected, which disables duplicate, edit and delete through the
		/// evaluator set up in the constructor.
		/// </summary>
		public Calibration SelectedCalibration {
			get { return _calibrationChooser.SelectedItem; }
		}

		public ILeftRightChooser<Calibration> Chooser {
			get { return _calibrationChooser; }
		}
		#endregion // EVTARA.FIT.FiberChek.Application.Inspection.ICalibrationsSetup Members

		#region Calibration Management

		public ICATCommand NewCalibration {
			get { return _newCalibrationCmd; }
		}

		/// <summary>
		/// Starts from the microscope's default calibration and lets the user edit it in a dialog.
		/// A committed result is placed in the active list if there is room and in the inactive
		/// list if not; it is saved at once, the chooser is rebuilt, and the new item is selected.
		/// </summary>
		void NewCalibrationImpl() {
			if (!DoPasswordVerify()) return;

			// NOTE: This is a temporary fix to get the edits to commit
			// It disables any async in the dispatcher and should be correct
			// within it's limited scope. It should only be temporary until we can
			// correctly wait on the edit dialog for this command.
			bool currentDispatcherAsync = CommandDispatcher.Current.IsAsync;
			CommandDispatcher.Current.IsAsync = false;

			Calibration cal = _microscope.GetDefaultCalibration();
			var names = _calibrationMgmntHelper.Calibrations.Select(c => c.Name);
			// The container overrides give the editor this microscope, the new calibration object
			// and the names of all existing calibrations in place of any container registrations.
			_currentEditor = _container.Resolve<CalibrationEditor>(new DependencyOverride(typeof(MicroscopeBase), _microscope),
																   new DependencyOverride(typeof(Calibration), cal),
																   new DependencyOverride(typeof(IEnumerable<string>), names));
			// Show returns whether to commit. The edits are read back from cal itself, the same
			// object the editor received.
			bool commitChanges = _container.Resolve<ICalibrationEditorView>().Show(_currentEditor);
			// Cleared once the dialog returns; while it is set, DoFinalClose closes the editor.
			_currentEditor = null;

			if (commitChanges) {
				Logger.Debug("About to commit changes.");
				string maxCapMsg = null;
				// When the active list is already at the limit, the new calibration goes inactive
				// and a warning is shown after saving. For example, with a limit of 12 and 12
				// active items, it is stored inactive.
				if (_calibrationChooser.RightItems.Count == _microscope.MaxNumCalibrations) {
					cal.Metadata.IsActive = false;
					cal.Metadata.SortIndex = (int)Int16.MaxValue;
					// The localized template uses {#} and {N}; these are remapped to {0} and {1}
					// so FormatAux fills in the limit and the calibration name.
					maxCapMsg = MiscUtils.FormatAux(LocalizationExtensions.Localize("MaxCapacityWarning")
						.Replace("{#}", "{0}").Replace("{N}", "{1}"), _microscope.MaxNumCalibrations, cal.Name);
				} else {
					cal.Metadata.IsActive = true;
					cal.Metadata.SortIndex = (int)Int16.MaxValue;
				}
				// Writes the chooser's current order and active sides into the calibrations'
				// metadata before the helper saves and the lists are rebuilt from it.
				_calibrationChooser.ApplyIndicesAndActiveFlags();
				int maxSortIndex;
				if (_calibrationChooser.RightItems.Count > 0)
					maxSortIndex = _calibrationChooser.RightItems.Max(c => c.Metadata.SortIndex);
				else
					maxSortIndex = 0;
				// The new sort index comes after the highest index in the active list, even when
				// the calibration itself is inactive. For example, active indices 1, 2 and 5 give
				// 6; an empty active list gives 1.
				cal.Metadata.SortIndex = maxSortIndex + 1;
				_calibrationMgmntHelper.SaveImmediately(cal);
				_calibrationChooser.RebuildCollections(_calibrationMgmntHelper.Calibrations.AsNonDeferred());
				// After the rebuild the chooser holds the helper's instances, so the saved
				// calibration is looked up again by name to select the object that is actually in
				// a list; First needs that name to be present.
				cal = _calibrationMgmntHelper.Calibrations.Where(c => c.Name == cal.Name).First();
				if (cal.Metadata.IsActive)
					_calibrationChooser.RightSelectedItem = cal;
				else
					_calibrationChooser.LeftSelectedItem = cal;
				MadeCalibrationEdits = true;

				if (maxCapMsg != null)
					_messageBoxSvc.Show(maxCapMsg, MessageBoxResponse.Ok, MessageBoxType.Warning);
			} else {
				Logger.Debug("Changes NOT committed.");
			}

			// turn async back on
			CommandDispatcher.Current.IsAsync = currentDispatcherAsync;
			// The event is sent whether or not the changes were committed. The device label is
			// added only for SCFMicroscope instances, and only when GetLabel, called with the
			// argument 500, returns a non-null label.
			Dictionary<string, string> evtParams = new Dictionary<string, string>();
			evtParams.Add("name", cal.Name);
			evtParams.Add("mic", _microscope.FullName);
			if (_microscope is SCFMicroscope) {
				string label;
				(((SCFMicroscope)_microscope).DolphinDevHost).GetLabel(out label, 500);
				if (label != null)
					evtParams.Add("lbl", label);
			}
			evtParams.Add("saved", commitChanges ? "1" : "0");
			Analytics.ActivityMonitor.Instance.TrackEvent("Device Setup", "New Calibration", evtParams);
		}

		public ICATCommand DuplicateCalibration {
			get { return _duplicateCalibrationCmd; }
		}

		/// <summary>
		/// Copies the selected calibration and opens the copy in the editor under a "Copy of" name.
		/// A committed copy then goes through the same capacity, sort-index, save and selection
		/// steps as NewCalibrationImpl.
		/// </summary>
		void DuplicateCalibrationImpl() {
			if (SelectedCalibration == null) return;

			if (!DoPasswordVerify()) return;

			// NOTE: This is a temporary fix to get the edits to commit
			// It disables any async in the dispatcher and should be correct
			// within it's limited scope. It should only be temporary until we can
			// correctly wait on the edit dialog for this command.
			bool currentDispatcherAsync = CommandDispatcher.Current.IsAsync;
			CommandDispatcher.Current.IsAsync = false;

			// The chooser's order and active flags are applied before Duplicate, so the copy
			// starts from the selection's current metadata.
			_calibrationChooser.ApplyIndicesAndActiveFlags();
			Calibration cal = SelectedCalibration.Duplicate();
			// This XML text is compared with the text taken after a committed edit to set the
			// "changed" analytics value.
			string oldConfig = cal.ToXElement().ToString();
			string newConfig = null;
			string name = string.Format(TranslationTables.Lookup("Calibration Editor/Copy of {N}"), SelectedCalibration.Name);
			// The name is capped at 40 bytes of UTF-8, so non-ASCII characters use up more than
			// one unit of the limit. For example, a formatted name of 46 bytes is shortened to fit
			// 40.
			cal.Name = name.LimitByteCount(40, Encoding.UTF8);
			var names = _calibrationMgmntHelper.Calibrations.Select(c => c.Name);
			_currentEditor = _container.Resolve<CalibrationEditor>(new DependencyOverride(typeof(MicroscopeBase), _microscope),
																   new DependencyOverride(typeof(Calibration), cal),
																   new DependencyOverride(typeof(IEnumerable<string>), names));
			bool commitChanges = _container.Resolve<ICalibrationEditorView>().Show(_currentEditor);
			_currentEditor = null;

			if (commitChanges) {
				Logger.Debug("About to commit changes.");
				newConfig = cal.ToXElement().ToString();
				string maxCapMsg = null;
				// The capacity check is the same as in NewCalibrationImpl: a full active list
				// sends the copy to the inactive list with a warning.
				if (_calibrationChooser.RightItems.Count == _microscope.MaxNumCalibrations) {
					cal.Metadata.IsActive = false;
					cal.Metadata.SortIndex = (int)Int16.MaxValue;
					maxCapMsg = MiscUtils.FormatAux(LocalizationExtensions.Localize("MaxCapacityWarning")
						.Replace("{#}", "{0}").Replace("{N}", "{1}"), _microscope.MaxNumCalibrations, cal.Name);
				} else {
					cal.Metadata.IsActive = true;
					cal.Metadata.SortIndex = (int)Int16.MaxValue;
				}
				_calibrationChooser.ApplyIndicesAndActiveFlags();
				int maxSortIndex;
				if (_calibrationChooser.RightItems.Count > 0)
					maxSortIndex = _calibrationChooser.RightItems.Max(c => c.Metadata.SortIndex);
				else
					maxSortIndex = 0;
				cal.Metadata.SortIndex = maxSortIndex + 1;
				_calibrationMgmntHelper.SaveImmediately(cal);
				_calibrationChooser.RebuildCollections(_calibrationMgmntHelper.Calibrations.AsNonDeferred());
				cal = _calibrationMgmntHelper.Calibrations.Where(c => c.Name == cal.Name).First();
				if (cal.Metadata.IsActive)
					_calibrationChooser.RightSelectedItem = cal;
				else
					_calibrationChooser.LeftSelectedItem = cal;
				MadeCalibrationEdits = true;

				if (maxCapMsg != null)
					_messageBoxSvc.Show(maxCapMsg, MessageBoxResponse.Ok, MessageBoxType.Warning);
			} else {
				Logger.Debug("Changes NOT committed.");
			}

			// turn async back on
			CommandDispatcher.Current.IsAsync = currentDispatcherAsync;
			Dictionary<string, string> evtParams = new Dictionary<string, string>();
			evtParams.Add("name", cal.Name);
			evtParams.Add("mic", _microscope.FullName);
			if (_microscope is SCFMicroscope) {
				string label;
				(((SCFMicroscope)_microscope).DolphinDevHost).GetLabel(out label, 500);
				if (label != null)
					evtParams.Add("lbl", label);
			}
			evtParams.Add("saved", commitChanges ? "1" : "0");
			// "changed" can only be 1 when the dialog was committed, and then only if the XML text
			// differs at all.
			bool changed = false;
			if (commitChanges) {
				changed = !string.Equals(oldConfig, newConfig);
			}  
			evtParams.Add("changed", changed ? "1" : "0");
			Analytics.ActivityMonitor.Instance.TrackEvent("Device Setup", "Duplicate Calibration", evtParams);
		}

		public ICATCommand EditCalibration {
			get { return _editCalibrationCmd; }
		}

		/// <summary>
		/// Edits a clone of the selection, so cancelling leaves the listed calibration untouched.
		/// Unlike new and duplicate, there is no capacity check and the sort index and selection
		/// are not changed.
		/// </summary>
		void EditCalibrationImpl() {
			if (SelectedCalibration == null) return;

			if (!DoPasswordVerify()) return;

			// NOTE: This is a temporary fix to get the edits to commit
			// It disables any async in the dispatcher and should be correct
			// within it's limited scope. It should only be temporary until we can
			// correctly wait on the edit dialog for this command.
			bool currentDispatcherAsync = CommandDispatcher.Current.IsAsync;
			CommandDispatcher.Current.IsAsync = false;

			// The editor receives every other calibration name; the edited one is left out of that
			// list.
			var names = _calibrationMgmntHelper.Calibrations.Select(c => c.Name).Except(SelectedCalibration.Name);
			Calibration cal = SelectedCalibration.Clone();
			string oldConfig = cal.ToXElement().ToString();
			string newConfig = null;
			_currentEditor = _container.Resolve<CalibrationEditor>(new DependencyOverride(typeof(MicroscopeBase), _microscope),
																   new DependencyOverride(typeof(Calibration), cal),
																   new DependencyOverride(typeof(IEnumerable<string>), names));
			bool commitChanges = _container.Resolve<ICalibrationEditorView>().Show(_currentEditor);
			_currentEditor = null;

			if (commitChanges) {
				Logger.Debug("About to commit changes.");
				newConfig = cal.ToXElement().ToString();
				// if name was changed, adjust ordering so correct field is update (ordering based on name)
				if (cal.Name != cal.Metadata.OriginalName) {
					Logger.Debug("Name was changed");
					// The chooser's state is applied and the lists are rebuilt from the helper
					// before the renamed clone is saved.
					_calibrationChooser.ApplyIndicesAndActiveFlags();
					// rebuild lists to account for name change
					_calibrationChooser.RebuildCollections(_calibrationMgmntHelper.Calibrations.AsNonDeferred());
				}
				_calibrationMgmntHelper.SaveImmediately(cal);
				MadeCalibrationEdits = true;
			} else {
				Logger.Debug("Changes NOT committed.");
			}

			// turn async back on
			CommandDispatcher.Current.IsAsync = currentDispatcherAsync;
			Dictionary<string, string> evtParams = new Dictionary<string, string>();
			evtParams.Add("name", cal.Name);
			evtParams.Add("mic", _microscope.FullName);
			if (_microscope is SCFMicroscope) {
				string label;
				(((SCFMicroscope)_microscope).DolphinDevHost).GetLabel(out label, 500);
				if (label != null)
					evtParams.Add("lbl", label);
			}
			evtParams.Add("saved", commitChanges ? "1" : "0");
			bool changed = false;
			if (commitChanges) {
				changed = !string.Equals(oldConfig, newConfig);
			}
			evtParams.Add("changed", changed ? "1" : "0");
			Analytics.ActivityMonitor.Instance.TrackEvent("Device Setup", "Edit Calibration", evtParams);
		}

		public ICATCommand DeleteCalibration {
			get { return _deleteCalibrationCmd; }
		}

		/// <summary>
		/// Asks for confirmation and accepts only Yes. The calibration is then marked in the helper
		/// and vanishes from the chooser, but it is only removed from storage by the helper's
		/// CommitChanges, which CommitChanges here reaches through the pending flag.
		/// </summary>
		void DeleteCalibrationImpl() {
			if (SelectedCalibration == null) return;

			if (!DoPasswordVerify()) return;

			string question = string.Format(TranslationTables.Lookup("DeleteCalibrationWarning"), SelectedCalibration.Name);
			MessageBoxResponse response = _messageBoxSvc.Show(question, "",
				MessageBoxResponse.Yes | MessageBoxResponse.No, MessageBoxType.Warning);
			if (response != MessageBoxResponse.Yes) return;
			// Applies the current order first so that the remaining calibrations keep their
			// arrangement through the rebuild.
			_calibrationChooser.ApplyIndicesAndActiveFlags();
			_calibrationMgmntHelper.MarkForDeletion(SelectedCalibration);
			_calibrationChooser.RebuildCollections(_calibrationMgmntHelper.Calibrations.AsNonDeferred());
			_pendingCalMgmntChanges = true;
		}

		#endregion // Calibration Management

		#region Password Protection

		public ICATCommand AddPasswordProtection {
			get { return _addPasswordCmd; }
		}

		/// <summary>
		/// Needs no password check because it only acts while unprotected. The dialog returns a
		/// hash through the out parameter, and only a non-empty hash is taken. It is held in memory
		/// and marked pending, and it reaches the database in CommitChanges.
		/// </summary>
		void AddPasswordProtectionImpl() {
			if (!_isPasswordProtected.Value) {
				IAddPasswordProtection addPasswordProtection = _container.TryResolve<IAddPasswordProtection>();
				if (addPasswordProtection != null) {
					string newPasswordHash;
					string message = MiscUtils.FormatAux(LocalizationExtensions.Localize("Calibrations/NewPassword").Replace("{N}", "{0}"), _microscope.FullName);
					bool added = addPasswordProtection.GetPassword(message, out newPasswordHash);
					if (added) {
						if (!string.IsNullOrEmpty(newPasswordHash)) {
							Logger.Debug("Adding new password for \"{0}\"", _microscope.FullName);
							_passwordHash = newPasswordHash;
							_isPasswordProtected.Value = true;
							_pendingCalMgmntChanges = true;
						} else {
							Logger.Warn("Password dialog returned empty password hash!");
						}
					} else {
						Logger.Debug("Add Password canceled by user.");
					}
				} else {
					Logger.Warn("No implementation of IAddPasswordProtection");
				}
			}
		}

		public ICATCommand RemovePasswordProtection {
			get { return _removePasswordCmd; }
		}

		/// <summary>
		/// The existing password must be verified before protection is dropped. The hash is cleared
		/// in memory only, and the database entry is removed in CommitChanges.
		/// </summary>
		void RemovePasswordProtectionImpl() {
			if (IsPasswordProtected) {
				if (DoPasswordVerify()) {
					_passwordHash = null;
					_isPasswordProtected.Value = false;
					_pendingCalMgmntChanges = true;
				}
			}
		}

		/// <summary>
		/// Protection shows as on only while this page is selected and a hash is held; deselecting
		/// forces it off, which in turn toggles the add and remove password commands.
		/// </summary>
		protected override void OnIsSelectedChanged() {
			if (IsSelected) {
				_isPasswordProtected.Value = !string.IsNullOrEmpty(_passwordHash);
			} else {
				_isPasswordProtected.Value = false;
			}
		}

		/// <summary>
		/// Returns true at once when no hash is held. Otherwise it skips the prompt for a
		/// microscope already in the runtime "UnlockedMicroscopes" list, or asks IVerifyPassword
		/// against the stored hash. It accepts by default if no verifier is registered.
		/// </summary>
		public override bool DoPasswordVerify() {
			bool passwordAccepted = true;
			if (!string.IsNullOrEmpty(_passwordHash)) {
				List<string> unlockedMicroscopes = _runtimeProperties.GetProperty<List<string>>("UnlockedMicroscopes");
				if (unlockedMicroscopes != null && unlockedMicroscopes.Contains(_microscope.FullName)) {
					passwordAccepted = true;
					Logger.Debug("\"{0}\" already unlocked.", _microscope.FullName);
				} else {
					// Despite the variable name, the verifier is handed the stored hash, not a
					// plain-text password.
					string password = _passwordHash;
					IVerifyPassword verifyPassword = _container.TryResolve<IVerifyPassword>();
					string message = MiscUtils.FormatAux(LocalizationExtensions.Localize("Calibrations/EnterPassword").Replace("{N}", "{0}"), _microscope.FullName);
					if (verifyPassword != null)
						passwordAccepted = verifyPassword.DoVerify(password, message);
					else {
						passwordAccepted = true;
						Logger.Warn("No implementation of IVerifyPassword");
					}
				}
				// On acceptance the microscope is recorded as unlocked, and the list is created
				// and stored first if it is missing. Later commands in the same runtime-property
				// scope therefore pass without asking again.
				if (passwordAccepted) {
					if (unlockedMicroscopes == null) {
						unlockedMicroscopes = new List<string>();
						_runtimeProperties.SetProperty(unlockedMicroscopes, "UnlockedMicroscopes");
					}
					unlockedMicroscopes.Add(_microscope.FullName);
				} else {
					Logger.Debug("Password verify failed.");
				}
			}
			return passwordAccepted;
		}
		#endregion // Password Protection

		#region Import/Export

		public ICATCommand ExportCalibrations {
			get { return _exportCalibrationsCmd; }
		}

		/// <summary>
		/// Export needs no password. The user picks calibrations from the active items followed by
		/// the inactive ones, then a save path. Cancelling either dialog ends the command without
		/// writing a file or sending analytics.
		/// </summary>
		void ExportCalibrationsImpl() {
			_calibrationChooser.ApplyIndicesAndActiveFlags();
			IEnumerable<Calibration> selected;
			if (!_container.Resolve<IItemsChooserView<EVTARA.FIT.FiberChek.Calibrations.Calibration>>().Show(LocalizationExtensions.Localize("Select Optical Settings"), true,
				_calibrationChooser.RightItems.Concat(_calibrationChooser.LeftItems), out selected))
				return;

			string filePath = _container.Resolve<IFileDialogService>().GetSaveFilePath(new FileDialogParams() {
				Filter = "Xml Files (*.xml)|*.xml"
			});
			if (filePath == null) return;
			// The extension is forced to xml. For example, "cals.txt" becomes "cals.xml" and
			// "cals" becomes "cals.xml".
			filePath = Path.ChangeExtension(filePath, "xml");
			XDocument document = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new object[0]);
			document.Add(new XElement("Calibrations"));
			// All selected calibrations go under one Microscope element, which is named after the
			// first one's MicroscopeName. With nothing selected the file holds only an empty
			// Calibrations root.
			if (selected.FirstOrDefault() != null) {
				XElement micElement = new XElement("Microscope", new object[] {
					new XAttribute("Name", selected.FirstOrDefault().Metadata.MicroscopeName)
				});
				document.Root.Add(micElement);
				foreach (var item in selected)
					micElement.Add(item.ToXElement());
			}
			document.Save(filePath);

			Dictionary<string, string> evtParams = new Dictionary<string, string>();
			string calCnt = _calibrationMgmntHelper.Calibrations.Count().ToInvariantString();
			evtParams.Add("mic", _microscope.FullName);
			evtParams.Add("calCnt", calCnt);
			string selCnt = selected.Count().ToInvariantString();
			evtParams.Add("selCnt", selCnt);
			Analytics.ActivityMonitor.Instance.TrackEvent("Device Setup", "Export Calibrations", evtParams);
		}

		public ICATCommand ImportCalibrations {
			get { return _importCalibrationsCmd; }
		}

		public event EventHandler<NameConflictEventArgs> ImportCalibrationConflict;

		/// <summary>
		/// Reads a calibrations XML file and keeps the entries whose microscope name matches this
		/// microscope. The user picks which ones to import, and name collisions with existing
		/// calibrations are resolved through ImportCalibrationConflict. The chosen entries are
		/// passed to the helper and marked pending for CommitChanges.
		/// </summary>
		void ImportCalibrationsImpl() {
			if (!DoPasswordVerify()) return;
			string filePath = _container.Resolve<IFileDialogService>().GetOpenFilePath(new FileDialogParams() {
				Filter = "Xml Files (*.xml)|*.xml"
			});
			if (filePath == null) return;

			Dictionary<string, string> evtParams = new Dictionary<string, string>();
			// A 16-digit hexadecimal ID from the current time ties together the several analytics
			// events that one import can raise.
			string importOperationId = DateTime.Now.ToBinary().ToString("X16", CultureInfo.InvariantCulture);
			evtParams.Add("mic", _microscope.FullName);
			evtParams.Add("importOpId", importOperationId);

			XDocument document = null;
			try {
				// The reader rejects any document that has a DTD and resolves no external
				// resources.
				XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
				using (XmlReader reader = XmlReader.Create(filePath, readerSettings))
					document = XDocument.Load(reader);
			} catch (Exception ex) {
				Logger.Error(string.Format("Caught excpetion trying to load imported calibrations from path \"{0}\"", filePath), ex);
				_messageBoxSvc.Show(LocalizationExtensions.Localize("Failed to load optical settings from file."), MessageBoxResponse.Ok, MessageBoxType.Error);
				evtParams.Add("ex", ex.Message);
				Analytics.ActivityMonitor.Instance.TrackEvent("Device Setup", "Import Calibrations / Error", evtParams);
				return;
			}

			Dictionary<string, Calibration> importFits = new Dictionary<string, Calibration>();
			DuplicateNameFixer importedDupeNameFixer = new DuplicateNameFixer(2);
			List<string> importedMicMismatches = new List<string>();
			bool partialMicNameMatchFound = false;
			// Descendants finds Calibration elements at any depth, so files with the Microscope
			// wrapper that export writes are read as well. Dictionary.Add throws on a repeated
			// key, which is why matching names go through the fixer first.
			foreach (XElement calElement in document.Root.Descendants("Calibration")) {
				Calibration cal = new Calibration();
				cal.FromXElement(calElement);
				if (IsMicNameMatch(cal.MicroscopeName, _microscope.FullName)) {
					string calName = importedDupeNameFixer.Fix(cal.Name);
					cal.Name = calName;
					cal.Metadata.OriginalName = calName;
					importFits.Add(calName, cal);
				} else {
					importedMicMismatches.Add(cal.Name);
					if (partialMicNameMatchFound == false) {
						// Removes a trailing "Model" plus digits from both names. For example,
						// "Scope Model 3" and "Scope Model 4" both become "Scope ", which marks a
						// partial match in which only the model number differs.
						var importMicNameStripped = Regex.Replace(cal.MicroscopeName, @"Model [0-9]+$", "");
						var currentMicNameStripped = Regex.Replace(_microscope.FullName, @"Model [0-9]+$", "");
						if(importMicNameStripped == currentMicNameStripped) {
							partialMicNameMatchFound = true;
						}
					}
				}
			}

			evtParams.Add("fileCnt", importFits.Count.ToInvariantString());
			// show message about mismatches if any, include in analytics
			if (importedMicMismatches.Count > 0) {
				// if the shortname is the same (model differs) add model@end
				var name = _microscope.ShortName;

				// On a partial match the short name gains the model suffix of the current
				// microscope, such as "Scope (Model 4)", so the user can see which model the file
				// must come from.
				if (partialMicNameMatchFound) {
					Match m = Regex.Match(_microscope.FullName, @"Model [0-9]+$");
					if (m.Success) {
						name = name + " (" + m.Value + ")";
					}
				}
				// The error lists each mismatched calibration name on its own line. The analytics
				// use a copy of the parameters, so "mismatches" does not appear in later events.
				string mismatchMsg = LocalizationExtensions.Localize("MicroscopeMismatchError", name)
					+ string.Format("\r\n\r\n{0}", string.Join("\r\n", importedMicMismatches));
				_messageBoxSvc.Show(mismatchMsg, MessageBoxResponse.Ok, MessageBoxType.Error);
				var evtParams2 = new Dictionary<string, string>(evtParams);
				evtParams2.Add("mismatches", string.Join(",", importedMicMismatches));
				Analytics.ActivityMonitor.Instance.TrackEvent("Device Setup", "Import Calibrations / Model Mismatch", evtParams2);
				// When every entry mismatched, the import stops here, so the "no settings found"
				// message below appears only for a file with no matching and no mismatching
				// entries.
				if (importFits.Count == 0) return;
			}
			if (importFits.Count == 0) {
				_messageBoxSvc.Show(LocalizationExtensions.Localize("No optical settings found in the file."), MessageBoxResponse.Ok);
				Analytics.ActivityMonitor.Instance.TrackEvent("Device Setup", "Import Calibrations", evtParams);
				return;
			}
			// Allow user to select calibrations to import from the file.
			IEnumerable<Calibration> selected;
			// Cancelling the selection ends the import without a final analytics event.
			if (!_container.Resolve<IItemsChooserView<EVTARA.FIT.FiberChek.Calibrations.Calibration>>().Show(LocalizationExtensions.Localize("Select Optical Settings"), true,
				importFits.Values.ToList(), out selected))
				return;
			// Re-keyed by name; the names are already unique because they came from the fixed
			// dictionary.
			importFits = selected.ToDictionary(c => c.Name);
			evtParams.Add("selCnt", importFits.Count.ToInvariantString());
			var existingCals = _calibrationMgmntHelper.Calibrations.ToDictionary(c => c.Name);
			var colliding = existingCals.Keys.Intersect(importFits.Keys).ToList();
			NameConflictResolution? resolution = null;
			// Each colliding name is resolved in turn. Once a handler sets RepeatResolution, its
			// choice is applied to all later collisions without raising the event again. For
			// example, three collisions with "Skip, repeat" at the first one skip all three and
			// send one event with remCnt 2.
			for (int i = 0; i < colliding.Count; i++) {
				NameConflictResolution res;
				// The rename candidate is computed against the existing calibration names only.
				string filePathRenamed = DuplicateNameFixer.FixSingleName(colliding[i], 2, existingCals.Keys);
				if (!resolution.HasValue) {
					NameConflictEventArgs ex = RaiseImportFileConflict(colliding[i], filePathRenamed, colliding.Count - i - 1);
					res = ex.Resolution;
					if (ex.RepeatResolution)
						resolution = ex.Resolution;
					Dictionary<string, string> evtParams2 = new Dictionary<string, string>(evtParams);
					evtParams2.Add("remCnt", (colliding.Count - i - 1).ToInvariantString());
					evtParams2.Add("reso", ex.Resolution.ToString());
					Analytics.ActivityMonitor.Instance.TrackEvent("Device Setup", "Import Calibrations / Name Conflict", evtParams2);
				} else
					res = resolution.Value;
				switch (res) {
					case NameConflictResolution.Replace:
						// handled by ImportCalibration call below
						break;
					case NameConflictResolution.Skip:
						importFits.Remove(colliding[i]);
						break;
					case NameConflictResolution.Rename:
						// Renaming moves the entry to its new key and also sets OriginalName, so
						// the import is stored under the new name.
						Calibration fit = importFits[colliding[i]];
						importFits.Remove(colliding[i]);
						fit.Name = filePathRenamed;
                        fit.Metadata.OriginalName = filePathRenamed;
						importFits[filePathRenamed] = fit;
						break;
					// Cancel ends the whole import before anything is passed to the helper.
					case NameConflictResolution.CancelAll:
						return;
				}
			}

			// The pending flag set after this loop lets CommitChanges pass its check even if the
			// chooser reports no change to its collections.
			foreach (Calibration cal in importFits.Values) {
				_calibrationMgmntHelper.ImportCalibration(cal);
			}
			_calibrationChooser.RebuildCollections(_calibrationMgmntHelper.Calibrations.AsNonDeferred());
			_pendingCalMgmntChanges = true;
			evtParams.Add("impCnt", importFits.Count.ToInvariantString());
			Analytics.ActivityMonitor.Instance.TrackEvent("Device Setup", "Import Calibrations", evtParams);
		}

		/// <summary>
		/// Names must match exactly, except for one hard-coded pair of microscope names that is
		/// accepted in either order.
		/// </summary>
		private static bool IsMicNameMatch(string name1, string name2) {
			if (name1 == "Digital FBP Model 2000" && name2 == "FiberChek")
				return true;

			if (name1 == "FiberChek" && name2 == "Digital FBP Model 2000")
				return true;

			return name1 == name2;
		}

		/// <summary>
		/// Handlers choose the outcome by setting Resolution and RepeatResolution on the arguments.
		/// With no subscriber, every collision is replaced without asking.
		/// </summary>
		NameConflictEventArgs RaiseImportFileConflict(string fileName, string fileNameRenamed, int remainingConflictCount) {
			NameConflictEventArgs ex = new NameConflictEventArgs(fileName, fileNameRenamed, remainingConflictCount);
			if (ImportCalibrationConflict != null)
				ImportCalibrationConflict(this, ex);
			else {
				ex.Resolution = NameConflictResolution.Replace;
				ex.RepeatResolution = true;
			}
			return ex;
		}

		#endregion // Import/Export

		#region SetupGroup Overrides

		/// <summary>
		/// Runs only when the chooser's lists changed or a delete, import or password change is
		/// pending, and only while the page is still open. It applies the chooser's state and
		/// commits the helper, then brings the database password in line with _passwordHash: it
		/// removes one that was cleared, adds a new one, or replaces a changed one by removal
		/// followed by addition.
		/// </summary>
		public override void CommitChanges() {
			if (_calibrationChooser.CollectionsChanged || _pendingCalMgmntChanges) {
				if (IsClosed == false) {
					_calibrationChooser.ApplyIndicesAndActiveFlags();
					BusyItem busyItem = _noteSvc.PostBusyItem("CalibrationsSetup.CommitChanges", "");
					_calibrationMgmntHelper.CommitChanges();
					busyItem.Dismiss();

					string micName = _microscope.FullName;

					if (FCProCore.DB.HasCalibrationsPassword(micName)) {
						if (string.IsNullOrEmpty(_passwordHash)) {
							Logger.Debug("Password was removed by user.");
							CommitRemovePassword();
						} else if (FCProCore.DB.GetCalibrationsPasswordHash(micName) != _passwordHash) {
							Logger.Debug("Password for \"{0}\" changed by user.", micName);
							// The new hash is added only after the old one is confirmed gone.
							if (CommitRemovePassword())
								CommitAddPassword();
						}
					} else {
						if (!string.IsNullOrEmpty(_passwordHash)) {
							Logger.Debug("Password added by user.");
							CommitAddPassword();
						}
					}
				}
			}
		}

		/// <summary>
		/// Success is judged by asking the database again after the removal, not by the call
		/// itself.
		/// </summary>
		private bool CommitRemovePassword() {
			Logger.Debug("Removing password for \"{0}\" from database.", _microscope.FullName);
			FCProCore.DB.RemoveCalibrationPassword(_microscope.FullName);
			bool succeeded = !FCProCore.DB.HasCalibrationsPassword(_microscope.FullName);
			if (!succeeded)
				Logger.Warn("Failed to remove password for \"{0}\" from database!", _microscope.FullName);
			return succeeded;
		}

		/// <summary>
		/// Success is checked the same way, by asking the database whether a password now exists.
		/// </summary>
		private bool CommitAddPassword() {
			Logger.Debug("Adding new password for \"{0}\" to database.", _microscope.FullName);
			FCProCore.DB.AddCalibrationPassword(_microscope.FullName, _passwordHash);
			bool succeeded = FCProCore.DB.HasCalibrationsPassword(_microscope.FullName);
			if (!succeeded)
				Logger.Warn("Failed to add new password for \"{0}\" to database!", _microscope.FullName);
			return succeeded;
		}

		/// <summary>
		/// Set to true by every committed new, duplicate or edit, and never reset in this class.
		/// </summary>
		public bool MadeCalibrationEdits {
			get;
			private set;
		}

		public int MaxNumActiveCalibrations {
			get {
				return _microscope.MaxNumCalibrations;
			}
		}

		/// <summary>
		/// Closes an editor dialog that is still open when the page closes for good.
		/// </summary>
		public override void DoFinalClose(bool changesCommitted) {
			base.DoFinalClose(changesCommitted);
			if (_currentEditor != null)
				_currentEditor.Close();
		}
		#endregion // SetupGroup Overrides

		#region IDataErrorInfo Members

		/// <summary>
		/// Reports an error only when there are more active items than allowed. For example, 13
		/// active items with a limit of 12 give the warning, while exactly 12 give none.
		/// </summary>
		string IDataErrorInfo.Error {
			get {
				if (Chooser.RightItems.Count > MaxNumActiveCalibrations)
					return LocalizationExtensions.Localize("MaxCalLimitWarning", (int)MaxNumActiveCalibrations);
				return null;
			}
		}

		/// <summary>
		/// There is no per-property validation; only the object-level Error is used.
		/// </summary>
		string IDataErrorInfo.this[string columnName] {
			get { return null; }
		}
		#endregion // IDataErrorInfo Members

		#region Private Data
		MicroscopeBase _microscope;
		ICalibrationChooser _calibrationChooser;
		CalibrationManagementHelper _calibrationMgmntHelper;
		/// <summary>
		/// Set by delete, import and the password commands; it lets CommitChanges run even when the
		/// chooser's collections are unchanged.
		/// </summary>
		bool _pendingCalMgmntChanges;
		/// <summary>
		/// The in-memory hash, where null or empty means unprotected. It can differ from the
		/// database until CommitChanges reconciles the two.
		/// </summary>
		string _passwordHash;
		CATActionCommand _newCalibrationCmd;
		CATActionCommand _duplicateCalibrationCmd;
		CATActionCommand _editCalibrationCmd;
		CATActionCommand _deleteCalibrationCmd;
		CATActionCommand _addPasswordCmd;
		CATActionCommand _removePasswordCmd;
		CATActionCommand _exportCalibrationsCmd;
		CATActionCommand _importCalibrationsCmd;
		/// <summary>
		/// Created only for USB-connected microscopes.
		/// </summary>
		CanExecuteStrategy _falseCanExecStgy;
		IUnityContainer _container;
		IMessageBoxServiceEx _messageBoxSvc;
		IRuntimePropertyScope _runtimeProperties;
		/// <summary>
		/// Non-null only while an editor dialog is open.
		/// </summary>
		CalibrationEditor _currentEditor;
		INotificationService _noteSvc;
		ILogger CommandLogger;
		#endregion // Private Data
	}
}
