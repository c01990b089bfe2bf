/*
 * Backs a setup page that lists inspection profiles in a left/right chooser and offers new,
 * duplicate, view, edit and delete commands on them. Chooser selection changes are re-raised as
 * SelectedProfile, which re-evaluates every command's can-execute predicate. New, duplicate, view
 * and edit open a profile editor view resolved from the Unity container; the three that modify
 * profiles write back only when the dialog is confirmed, then pass the result to an abstract
 * commit hook and report an activity event. While a dialog is open, _currentEditor holds its
 * editor so a final close can shut it. Subclasses supply loading, the two profile lists, the
 * command predicates and persistence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using Unity;
using EVTARA.FIT.Logging;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Analytics;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
	#region Class ProfilesSetupBase
	/// <summary>
	/// Abstract base: subclasses decide which profiles sit on each side of the chooser and what
	/// committing a new, duplicated, edited or deleted profile means.
	/// </summary>
	public abstract class ProfilesSetupBase : SetupGroup, IProfilesSetupBase
	{
		#region Data Members
		protected ProfileChooser2 _chooser;
		protected MicroscopeType _selectedMicType;
		protected bool _shouldCommitChanges;
		protected CATActionCommand _newProfileCmd;
		protected CATActionCommand _duplicateProfileCmd;
		protected CATActionCommand _viewProfileCmd;
		protected CATActionCommand _editProfileCmd;
		protected CATActionCommand _deleteProfileCmd;
		protected IUnityContainer _container;
		protected IMessageBoxServiceEx _messageBoxSvc;
		protected IRuntimePropertyScope _runtimeProperties;
		/// <summary>
		/// Non-null only while an editor dialog is open, so DoFinalClose can close it; each command
		/// sets it back to null after the dialog returns.
		/// </summary>
		protected ProfileEditor _currentEditor;
		private ILogger CommandLogger;
		#endregion

		#region Constructors
		/// <summary>
		/// The base receives the preview-closed and closed event names for either software setup or
		/// device setup, chosen by isSoftwareSetup.
		/// </summary>
		public ProfilesSetupBase(IUnityContainer container, IMessageBoxServiceEx msgBoxSvc, IRuntimePropertyScope runtimeProperties, IEventScope eventSvc,
				ILoggerFactory loggerFactory, bool isSoftwareSetup)
			: base(new LocalizedString("Analysis Profiles"), eventSvc, loggerFactory,
				isSoftwareSetup ? MiscUtils.FullName(EventIDs.Window.SoftwareSetupPreviewClosed) : MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed),
				isSoftwareSetup ? MiscUtils.FullName(EventIDs.Window.SoftwareSetupClosed) : MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed))
		{
			// A null factory is replaced so CreateLogger below always has an instance to call.
			if (loggerFactory == null) { loggerFactory = new NullLoggerFactory(); }

			CommandLogger = loggerFactory.CreateLogger("ProfilesSetup.Command");

			_container = container;
			_messageBoxSvc = msgBoxSvc;
			_runtimeProperties = runtimeProperties;

			_chooser = new ProfileChooser2();
			// Only the chooser's SelectedItem change is forwarded (see OnChooserPropertyChanged),
			// and it surfaces as SelectedProfile.
			_chooser.PropertyChanged += (o,e) => { OnChooserPropertyChanged(e.PropertyName); };

			_newProfileCmd = new CATActionCommand(this, "NewProfile", NewProfileImpl, CommandLogger);
			_duplicateProfileCmd = new CATActionCommand(this, "DuplicateProfile", DuplicateProfileImpl, CommandLogger);
			_viewProfileCmd = new CATActionCommand(this, "ViewProfile", ViewProfileImpl, CommandLogger);
			_editProfileCmd = new CATActionCommand(this, "EditProfile", EditProfileImpl, CommandLogger);
			_deleteProfileCmd = new CATActionCommand(this, "DeleteProfile", DeleteProfileImpl, CommandLogger);

			// Each command gets its own evaluator bound to the matching abstract Can* method,
			// re-run whenever this object raises SelectedProfile.
			PropertyEvaluator<bool> evaluator = new PropertyEvaluator<bool> { EvaluateFunction = CanNewProfile };
			evaluator.AddPropertyTrigger(this, "SelectedProfile");
			_newProfileCmd.ConfigureCanExecuteStrategy(evaluator);

			evaluator = new PropertyEvaluator<bool> { EvaluateFunction = CanDuplicateProfile };
			evaluator.AddPropertyTrigger(this, "SelectedProfile");
			_duplicateProfileCmd.ConfigureCanExecuteStrategy(evaluator);

			evaluator = new PropertyEvaluator<bool> { EvaluateFunction = CanViewProfile };
			evaluator.AddPropertyTrigger(this, "SelectedProfile");
			_viewProfileCmd.ConfigureCanExecuteStrategy(evaluator);

			evaluator = new PropertyEvaluator<bool> { EvaluateFunction = CanEditProfile };
			evaluator.AddPropertyTrigger(this, "SelectedProfile");
			_editProfileCmd.ConfigureCanExecuteStrategy(evaluator);

			evaluator = new PropertyEvaluator<bool> { EvaluateFunction = CanDeleteProfile };
			evaluator.AddPropertyTrigger(this, "SelectedProfile");
			_deleteProfileCmd.ConfigureCanExecuteStrategy(evaluator);

			IsLoaded = false;
		}
		#endregion

		#region Methods and Properties
		public virtual InspectionProfile SelectedProfile { get { return _chooser.SelectedItem; } }
		public virtual ILeftRightChooser<InspectionProfile> Chooser { get { return _chooser; } }
		#endregion

		#region ICommand Properties
		public ICATCommand NewProfile { get { return _newProfileCmd; } }
		public ICATCommand DuplicateProfile { get { return _duplicateProfileCmd; } }
		public ICATCommand ViewProfile { get { return _viewProfileCmd; } }
		public ICATCommand EditProfile { get { return _editProfileCmd; } }
		public ICATCommand DeleteProfile { get { return _deleteProfileCmd; } }
		#endregion

		#region SetupGroup Implementation
		/// <summary>
		/// DoLoad runs at most once; a later Load after success does nothing. If DoLoad throws,
		/// IsLoading stays true and IsLoaded stays false.
		/// </summary>
		public override void Load()
		{
			if (!IsLoaded)
			{
				IsLoading = true;
				DoLoad();
				IsLoading = false;
				IsLoaded = true;
			}
		}
		#endregion

		#region Implementation
		/// <summary>
		/// Set to true after a committed new, duplicate or edit; deleting does not set it.
		/// </summary>
		public bool HasEditedProfile { get;  protected set; }

		protected abstract void DoLoad();
		protected abstract IEnumerable<InspectionProfile> GetLeftProfiles();
		protected abstract IEnumerable<InspectionProfile> GetRightProfiles();
		protected abstract bool CanNewProfile();
		protected abstract bool CanDuplicateProfile();
		protected abstract bool CanViewProfile();
		protected abstract bool CanEditProfile();
		protected abstract bool CanDeleteProfile();
		protected abstract void OnCommitNewProfile(InspectionProfile profile);
		protected abstract void OnCommitDuplicateProfile(InspectionProfile original, InspectionProfile profile);
		protected abstract void OnCommitEditProfile(InspectionProfile profile);
		protected abstract void OnCommitDeleteProfile(InspectionProfile profile);
		protected abstract string GetMgrType();
		protected abstract string[] GetExistingNames();
		protected abstract void DoCommitChanges();

		protected virtual void OnChooserPropertyChanged(string propertyName)
		{
			if (propertyName == "SelectedItem") { NotifyPropertyChanged("SelectedProfile"); }
		}

		/// <summary>
		/// Replaces both chooser lists with fresh results from the subclass getters.
		/// </summary>
		protected virtual void RebuildCollections()
		{
			_chooser.ResetCollections(GetLeftProfiles(), GetRightProfiles());
		}

		private void NewProfileImpl()
		{
			// A new profile always starts from the Compact default, whatever _selectedMicType
			// holds.
			InspectionProfile profile = InspectionProfile.NewDefaultProfile(MicroscopeType.Compact);
			_currentEditor = new ProfileEditor(profile, GetExistingNames());
			_currentEditor.NumberOfZones = 3;								// no "dots" to work with yet; assume new profile is to have 3 zones

			IProfileEditorView view = _container.Resolve<IProfileEditorView>();
			bool commit = view.Show(_currentEditor);
			// Writing back only on commit leaves the profile object as the default when the dialog
			// is cancelled.
			if (commit) { _currentEditor.UpdateSource(); }			// apply user changes to profile data
			_currentEditor = null;

			if (commit)
			{
				profile.Metadata.AuxInfo.Set("IsModified", true);
			   OnCommitNewProfile(profile);
			   HasEditedProfile = true;
			}
			else
			{
				Logger.Debug("Changes NOT committed.");
			}

			// Analytics payload: the profile name and "1" or "0" for whether it was saved; the
			// event name is prefixed with GetMgrType().
			Dictionary<string, string> ad = new Dictionary<string, string>();
			ad.Add("name", profile.Name);
			ad.Add("saved", commit ? "1" : "0");

			ActivityMonitor.Instance.TrackEvent("Software Setup", GetMgrType() + "New Profile", ad);
		}

		private void DuplicateProfileImpl()
		{
			if (SelectedProfile == null) { return; }
			InspectionProfile newProfile = SelectedProfile.Duplicate();
			// For example a profile named "Std" becomes the localized "Copy of {N}" template
			// formatted with "Std".
			newProfile.Name = MiscUtils.FormatAux("Copy of {N}".Localize(), newProfile.Name);
			_currentEditor = new ProfileEditor(newProfile, GetExistingNames());

			// A copy of a read-only profile starts with empty notes.
			if (SelectedProfile.IsReadOnly) { newProfile.Notes = string.Empty; }

			// Taken after the rename and notes reset, so "changed" below reflects only what the
			// user altered in the dialog.
			string origProfileChecksum = newProfile.ComputeChecksum();

			IProfileEditorView view = _container.Resolve<IProfileEditorView>();
			bool commit = view.Show(_currentEditor);

			if (commit)
			{
				// Unlike NewProfileImpl, the modified flag is set before the editor writes its
				// values back.
				newProfile.Metadata.AuxInfo.Set("IsModified", true);
				_currentEditor.UpdateSource();			// apply user changes to profile data
				Logger.Debug("About to commit changes.");
				OnCommitDuplicateProfile(SelectedProfile, newProfile);
				HasEditedProfile = true;
			}
			else
			{
				Logger.Debug("Changes NOT committed.");
			}
			_currentEditor = null;

			Dictionary<string, string> ad = new Dictionary<string, string>();
			ad.Add("name", newProfile.Name);
			ad.Add("saved", commit ? "1" : "0");

			bool changed = false;
			if (commit)
			{
				// Checksums are compared ignoring case; any difference marks the duplicate as
				// changed.
				changed = !MiscUtils.EqualsIgnoreCase(origProfileChecksum, newProfile.ComputeChecksum());
			}

			ad.Add("changed", changed ? "1" : "0");
			ActivityMonitor.Instance.TrackEvent("Software Setup", GetMgrType() + "Duplicate Profile", ad);
		}

		private void ViewProfileImpl()
		{
			if (SelectedProfile == null) { return; }
			InspectionProfile profile = SelectedProfile;
			// Built without the list of existing names, and the dialog result is ignored, so
			// nothing is written back from a view.
			_currentEditor = new ProfileEditor(profile);

			IProfileEditorView view = _container.Resolve<IProfileEditorView>();
			view.Show(_currentEditor);

			_currentEditor = null;

			// Unlike the other commands, the view event carries a single "name_" string rather
			// than a dictionary.
			ActivityMonitor.Instance.TrackEvent("Software Setup", GetMgrType() + "View Profile", "name_" + profile.Name);
		}

		private void EditProfileImpl()
		{
			// Read-only and missing selections cannot be edited.
			if (SelectedProfile == null || SelectedProfile.IsReadOnly) { return; }

			// set up the editor
			InspectionProfile originalProfile = SelectedProfile;

			if (!CheckPasswordProtection(originalProfile)) { return; }

			string origProfileChecksum = originalProfile.ComputeChecksum();
			string editedProfileChecksum = null;

			// The dialog edits a clone, so cancelling leaves the original untouched; on commit
			// CopyFrom copies the values into the original instance, which the chooser already
			// holds.
			InspectionProfile profile = originalProfile.Clone(true);
			// The profile's own name is removed from the existing names list, so keeping the
			// current name is not treated as a clash.
			_currentEditor = new ProfileEditor(profile, GetExistingNames().Except(originalProfile.Name));

			// show and handle result
			IProfileEditorView view = _container.Resolve<IProfileEditorView>();
			bool commit = view.Show(_currentEditor);

			if (commit)
			{
				_currentEditor.UpdateSource();			// apply user changes to profile data
				originalProfile.CopyFrom(profile, true);
				originalProfile.Metadata.AuxInfo.Set("IsModified", true);

				// Computed after copying back but before the revision is incremented, and compared
				// with the checksum taken before the dialog.
				editedProfileChecksum = originalProfile.ComputeChecksum();
				originalProfile.IncrementRevision();

				Logger.Debug("About to commit changes.");
				OnCommitEditProfile(originalProfile);
				HasEditedProfile = true;
			}
			else
			{
				Logger.Debug("Changes NOT committed.");
			}
			_currentEditor = null;

			Dictionary<string, string> ad = new Dictionary<string, string>();
			ad.Add("name", originalProfile.Name);
			ad.Add("saved", commit ? "1" : "0");

			bool changed = false;
			if (commit)
			{
				changed = !MiscUtils.EqualsIgnoreCase(origProfileChecksum, editedProfileChecksum);
			}

			ad.Add("changed", changed ? "1" : "0");
			ActivityMonitor.Instance.TrackEvent("Software Setup", GetMgrType() + "Edit Profile", ad);
		}

		private void DeleteProfileImpl()
		{
			if (SelectedProfile == null) { return; }

			// show confirmation dialog
			string prompt = string.Format(TranslationTables.Lookup("DeleteProfileWarning"), SelectedProfile.Name);

			// Any answer other than Yes cancels the delete.
			if (_messageBoxSvc.Show(prompt, "", MessageBoxResponse.YesNo, MessageBoxType.Question) != MessageBoxResponse.Yes) { return; }

			// The password is checked only after the user confirms; a locked profile that fails
			// verification is not deleted.
			if (CheckPasswordProtection(SelectedProfile)) { OnCommitDeleteProfile(SelectedProfile); }
		}

		/// <summary>
		/// Returns true at once for a profile without a stored hash. Otherwise a name already in
		/// the runtime "UnlockedProfiles" list counts as unlocked; if not, the resolved
		/// IVerifyProfilePassword checks the hash. After a successful unlock the name is added to
		/// that list, which is created and stored first when absent, so later checks in the same
		/// runtime scope skip the prompt.
		/// </summary>
		private bool CheckPasswordProtection(InspectionProfile profile)
		{
			bool isUnlocked = profile.PasswordMD5HashBase64.IsNullOrEmpty();

			if (!isUnlocked)
			{
				List<string> unlockedProfiles = _runtimeProperties.GetProperty<List<string>>("UnlockedProfiles");

				if (unlockedProfiles != null && unlockedProfiles.Contains(profile.Name))
				{
					isUnlocked = true;
				}
				else
				{
					IVerifyProfilePassword verifyPassword = _container.Resolve<IVerifyProfilePassword>();
					isUnlocked = verifyPassword.DoVerify(profile.PasswordMD5HashBase64, profile.Name);
				}

				if (isUnlocked)
				{
					if (unlockedProfiles == null)
					{
						unlockedProfiles = new List<string>();
						_runtimeProperties.SetProperty<List<string>>(unlockedProfiles, "UnlockedProfiles");
					}

					unlockedProfiles.Add(profile.Name);
				}
			}

			return isUnlocked;
		}
		#endregion

		#region IUserSettingsControl Methods
		/// <summary>
		/// Base close handling runs first, then any editor dialog still open is closed.
		/// </summary>
		public override void DoFinalClose(bool changesCommitted)
		{
			base.DoFinalClose(changesCommitted);

			if (_currentEditor != null) { _currentEditor.Close(); }
		}

		public override void CommitChanges()
		{
			// A busy notification is shown while the subclass commits; if DoCommitChanges throws,
			// Dismiss is not reached.
			var ntf = _container.Resolve<INotificationService>().PostBusyItem("ProfileSetupBase.CommitChanges", null);

			DoCommitChanges();

			ntf.Dismiss();
		}

		protected bool IsLeftProfile(InspectionProfile profile)
		{
			// Membership is by reference, so an equal but separate profile instance is not found.
			return _chooser.LeftItems.Any(p => p == profile);
		}

		protected bool IsRightProfile(InspectionProfile profile)
		{
			return _chooser.RightItems.Any(p => p == profile);
		}
		#endregion
	}
	#endregion
}
