/*
 * Lets the user manage inspection profiles for one microscope type at a time through a two-list
 * chooser. The left list holds profiles associated with the selected type but inactive, and the
 * right list holds associated and active ones. Both are sorted by the per-type sort index, then by
 * name. Moving an item flips its active flag for that type, and new, duplicate, edit and delete
 * commits save through the helper, rebuild the lists and reselect the result. DoLoad creates that
 * helper, so anything that reads profiles needs a load first. Three commands associate profiles
 * with microscope types, import profile files and export profile files, and each reports usage
 * data to ActivityMonitor.
 */
using System.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Analytics;
using System;
using System.IO;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Logging;
using Unity;
using System.Collections.Generic;
using System.Text;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    /// <summary>
    /// Implements the profiles setup.
    /// </summary>
    public class PCProfilesSetup : ProfilesSetupBase
    {
        #region Private Fields

        /// <summary>
        /// Shortcut to the profile store.
        /// </summary>
        IProfileStore _profileStore;

        /// <summary>
        /// Handles data operations.
        /// </summary>
        private ProfileSetupHelper _helper;

        /// <summary>
        /// Backing member for cmdAssociateMicroscopes property.
        /// </summary>
        private CATActionCommand _associateMicroscopesCmd;

        /// <summary>
        /// Backing member for cmdImport property.
        /// </summary>
        private CATActionCommand _importCmd;

        /// <summary>
        /// Backing member for cmdExport property.
        /// </summary>
        private CATActionCommand _exportCmd;

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PCProfilesSetup"/> class.
        /// </summary>
        /// <param name="profileStore">An instance to retrieve inspection profiles.</param>
        /// <param name="container">The unity container instance.</param>
        /// <param name="msgBoxSvc">Shows message boxes with the correct header.</param>
        /// <param name="runtimeProperties">Application scope properties which are not permanent or are longer lived between sessions.</param>
        /// <param name="eventSvc">Creates a local event aggregator which will be disposed after the dialog closes.</param>
        /// <param name="loggerFactory">Provides logging services to the control.</param>
        public PCProfilesSetup(IProfileStore profileStore, IUnityContainer container, IMessageBoxServiceEx msgBoxSvc, IRuntimePropertyScope runtimeProperties, IEventScope eventSvc, ILoggerFactory loggerFactory) : base(container, msgBoxSvc, runtimeProperties, eventSvc, loggerFactory, true)
        {
            // Only stored here; DoLoad wraps it in the helper, so _helper stays null until the
            // control is loaded.
            _profileStore = profileStore;

            // These handlers keep each profile's IsActive flag for the current type in step with
            // the list the user moved it into.
            _chooser.OnMoveLeft += chooser_OnMoveLeft;
            _chooser.OnMoveRight += chooser_OnMoveRight;

            // Replacing a null factory guarantees that cmdLogger, which all three commands share,
            // is never null.
            if (loggerFactory == null)
                loggerFactory = new NullLoggerFactory();

            var cmdLogger = loggerFactory.CreateLogger("ProfilesSetup.Command");

            // Each command wraps one private Impl method and is exposed read-only through the
            // matching ICATCommand property further down.
            _associateMicroscopesCmd = new CATActionCommand(this, "AssociateMicroscopes", AssociateMicroscopesImpl, cmdLogger);
            _importCmd = new CATActionCommand(this, "ImportProfiles", ImportProfilesImpl, cmdLogger);
            _exportCmd = new CATActionCommand(this, "ExportProfiles", ExportProfilesImpl, cmdLogger);
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets or sets a microscope type to use to show associated profiles.
        /// </summary>
        public MicroscopeType SelectedMicroscopeType
        {
            // The property has no backing field of its own, so the chooser remains the single
            // holder of the selected type.
            get
            {
                return _chooser.SelectedMicroscopeType;
            }
            set
            {
                // Changes to this value come back through OnChooserPropertyChanged, which rebuilds
                // the lists once the control is loaded.
                _chooser.SelectedMicroscopeType = value;
            }
        }

        #endregion
        #region Private Event Handlers

        /// <summary>
        /// Handles the OnMoveLeft event.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        void chooser_OnMoveLeft(object sender, DotNetCommons.EventArgs<InspectionProfile> e)
        {
            // Only the flag for the current type is cleared, and other types keep their own flags;
            // the left list's sort indices are then reapplied for that type.
            e.Item.Metadata.IsActive[SelectedMicroscopeType] = false;
            _chooser.ApplyLeftSortIndices(SelectedMicroscopeType);
        }

        /// <summary>
        /// Handles the OnMoveRight event.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        void chooser_OnMoveRight(object sender, DotNetCommons.EventArgs<InspectionProfile> e)
        {
            // Mirrors the left-move handler: the profile becomes active for the current type only,
            // and the right list's order is written back as sort indices.
            e.Item.Metadata.IsActive[SelectedMicroscopeType] = true;
            _chooser.ApplyRightSortIndices(SelectedMicroscopeType);
        }

        #endregion
        #region Protected Members

        /// <summary>
        /// Called when the UI chooser has a chooser property changed.
        /// </summary>
        /// <param name="propertyName">The property name that was changed.</param>
        protected override void OnChooserPropertyChanged(string propertyName)
        {
            // The base handling runs first, and the change is then re-raised under this class's
            // own pass-through property name.
            base.OnChooserPropertyChanged(propertyName);
            if (propertyName == "SelectedMicroscopeType")
            {
                NotifyPropertyChanged("SelectedMicroscopeType");
                // The list getters read from _helper, which only exists after DoLoad, so
                // rebuilding is skipped before the control is loaded.
                if (IsLoaded)
                    RebuildCollections();
            }
        }

        /// <summary>
        /// Performs the proper action when the control is loaded.
        /// </summary>
        protected override void DoLoad()
        {
            // A new helper is built on every load, and it must exist before RebuildCollections
            // runs below.
            _helper = new ProfileSetupHelper(_profileStore);

            // The lists are first built for whatever type is current, and the code then tries to
            // move to the type and profile the microscope selector is using.
            RebuildCollections();

            // Try to position the UI choose to a more convenient starting position.
            IMPCSelector mpc = _container.TryResolve<IMPCSelector>();
            // TryResolve yields null when no selector is registered, and in that case the chooser
            // keeps its current position.
            if (mpc != null)
            {
                MicroscopeBase scope = null;
                // The selected microscope is preferred, then the first available one; if neither
                // exists, the type is left unchanged.
                if (mpc.SelectedMicroscope != null)
                    scope = mpc.SelectedMicroscope;
                else
                    scope = mpc.AvailableMicroscopes.FirstOrDefault();
                if (scope != null)
                    _chooser.SelectedMicroscopeType = scope.MicroscopeType;

                // The profile is matched by name against the right (active) list only, so a
                // profile that is inactive for this type is never preselected.
                if (mpc.SelectedProfile != null)
                {
                    var profile = _chooser.RightItems.Where(p => p.Name == mpc.SelectedProfile.Name).FirstOrDefault();
                    if (profile != null)
                        _chooser.RightSelectedItem = profile;
                }
            }
        }

        /// <summary>
        /// Retrieves the profiles which are associated with the selected microscoope type but
        /// are not active for the selected microscope type.
        /// </summary>
        protected override IEnumerable<InspectionProfile> GetLeftProfiles()
        {
            // Example: a profile associated with the current type, with IsActive false and
            // SortIndex 3, comes before one with SortIndex 5, and equal indices fall back to name
            // order.
            return _helper.GetProfiles().Where(p => p.Metadata.IsAssociated[SelectedMicroscopeType]).Where(p => !p.Metadata.IsActive[SelectedMicroscopeType]).OrderBy(p => p.Metadata.SortIndex[SelectedMicroscopeType]).ThenBy(p => p.Name);
        }

        /// <summary>
        /// Retrieves the profiles which are associated with the selected microscoope type and
        /// are active for the selected microscope type.
        /// </summary>
        /// <returns>An enumerator of profiles to show by default in the right side.</returns>
        protected override IEnumerable<InspectionProfile> GetRightProfiles()
        {
            // Same filter and order as GetLeftProfiles except that IsActive must be true; an
            // unassociated profile appears in neither list.
            return _helper.GetProfiles().Where(p => p.Metadata.IsAssociated[SelectedMicroscopeType]).Where(p => p.Metadata.IsActive[SelectedMicroscopeType]).OrderBy(p => p.Metadata.SortIndex[SelectedMicroscopeType]).ThenBy(p => p.Name);
        }

        /// <summary>
        /// Determines whether the new profile button should be enabled.
        /// </summary>
        /// <returns>True if the new profile should be enabled.</returns>
        protected override bool CanNewProfile()
        {
            // Creating a profile needs no selection, so the button is always enabled.
            return true;
        }

        /// <summary>
        /// Determines whether the duplicate profile button should be enabled.
        /// </summary>
        /// <returns>True if the duplicate profile button should be enabled.</returns>
        protected override bool CanDuplicateProfile()
        {
            // Duplicating needs a selected profile and is allowed for read-only ones too.
            return SelectedProfile != null;
        }

        /// <summary>
        /// View is enabled only for read-only profiles, while edit and delete need writable ones.
        /// With a selection, exactly one of view and edit is therefore available.
        /// </summary>
        protected override bool CanViewProfile()
        {
            return SelectedProfile != null && SelectedProfile.IsReadOnly;
        }

        /// <summary>
        /// Determines whether the edit profile button should be enabled.
        /// </summary>
        /// <returns>True if the edit profile button should be enabled.</returns>
        protected override bool CanEditProfile()
        {
            return SelectedProfile != null && !SelectedProfile.IsReadOnly;
        }

        /// <summary>
        /// Determines whether the delete profile button should be enabled.
        /// </summary>
        /// <returns>True if the delete profile button should be enabled.</returns>
        protected override bool CanDeleteProfile()
        {
            return SelectedProfile != null && !SelectedProfile.IsReadOnly;
        }

        /// <summary>
        /// Commit changes to a new profile.
        /// </summary>
        /// <param name="profile">The profile which should be saved/commited.</param>
        protected override void OnCommitNewProfile(InspectionProfile profile)
        {
            // This is the same value SelectedMicroscopeType returns, read straight from the
            // chooser.
            MicroscopeType type = _chooser.SelectedMicroscopeType;

            // The new profile is associated and active for the current type only; flags for other
            // types are left as the profile already has them.
            profile.Metadata.IsAssociated[type] = true;
            profile.Metadata.IsActive[type] = true;
            // Int16.MaxValue (32767) sorts after any smaller index, so the new profile lands at
            // the end of the right list, with ties ordered by name.
            profile.Metadata.SortIndex[type] = Int16.MaxValue;

            _helper.SaveProfile(profile);

            RebuildCollections();

            // IsActive was just set to true for this same type, so the right-hand branch is the
            // one taken for new profiles.
            if (profile.Metadata.IsActive[SelectedMicroscopeType])
            {
                _chooser.RightSelectedItem = profile;
            }
            else
            {
                _chooser.LeftSelectedItem = profile;
            }
        }

        /// <summary>
        /// Commit changes to a duplicated profile.
        /// </summary>
        /// <param name="profile">The profile which should be saved/commited.</param>
        protected override void OnCommitDuplicateProfile(InspectionProfile original, InspectionProfile profile)
        {
            // The sort index is reset for every MicroscopeType value, so the copy sorts last in
            // any type's list; its association and active flags are not touched here.
            foreach (MicroscopeType type in Enum.GetValues(typeof(MicroscopeType)))
                profile.Metadata.SortIndex[type] = Int16.MaxValue;

            _helper.SaveProfile(profile);

            RebuildCollections();

            // The side to select depends on whether the copy is active for the current type.
            if (profile.Metadata.IsActive[SelectedMicroscopeType])
            {
                _chooser.RightSelectedItem = profile;
            }
            else
            {
                _chooser.LeftSelectedItem = profile;
            }
        }

        /// <summary>
        /// Commit changes to a modified a profile.
        /// </summary>
        /// <param name="profile">The profile which should be saved/commited.</param>
        protected override void OnCommitEditProfile(InspectionProfile profile)
        {
            // Saves the edited profile, rebuilds the lists and reselects it on whichever side its
            // active flag for the current type now places it.
            _helper.SaveProfile(profile);

            RebuildCollections();

            if (profile.Metadata.IsActive[SelectedMicroscopeType])
            {
                _chooser.RightSelectedItem = profile;
            }
            else
            {
                _chooser.LeftSelectedItem = profile;
            }
        }

        /// <summary>
        /// Commit changes to a deleted profile.
        /// </summary>
        /// <param name="profile">The profile which should be saved/commited.</param>
        protected override void OnCommitDeleteProfile(InspectionProfile profile)
        {
            // After deleting, the flag forces DoCommitChanges to write even when the chooser
            // reports that its collections did not change.
            _helper.DeleteProfile(profile);

            RebuildCollections();

            _shouldCommitChanges = true;
        }

        /// <summary>
        /// Gets the manager type to empty string to remove the manager type in the header.
        /// </summary>
        /// <returns>The manager string.</returns>
        protected override string GetMgrType()
        {
            // An empty string is returned so the header shows no manager type.
            return "";
        }

        /// <summary>
        /// Gets the array of names of existing profiles.
        /// </summary>
        /// <returns>An array of existing profile names.</returns>
        protected override string[] GetExistingNames()
        {
            // The helper's name list is handed back as is.
            return _helper.ExistingNames;
        }

        /// <summary>
        /// Perform the proper action when changes are to be committed.
        /// </summary>
        protected override void DoCommitChanges()
        {
            // Changes are written only when the chooser lists changed or a delete or association
            // set the flag, and never once IsClosed is true.
            if (_chooser.CollectionsChanged || _shouldCommitChanges)
            {
                if (!IsClosed)
                {
                    _helper.CommitChanges();
                }
            }
        }

        /// <summary>
        /// Performs the real commit changes to file.
        /// </summary>
        internal void HelperCommitChanges()
        {
            // Unlike DoCommitChanges, this writes unconditionally, with no change check and no
            // IsClosed check.
            _helper.CommitChanges();
        }

        /// <summary>
        /// Perform the proper action when disposing.
        /// </summary>
        protected override void DoDispose()
        {
            // _helper can be null when the control was never loaded, so it is checked; the chooser
            // is disposed in all cases.
            _chooser.Dispose();
            if (_helper != null)
                _helper.Dispose();
        }

        #endregion

        #region Associate Microscopes

        public ICATCommand AssociateMicroscopes
        {
            get { return _associateMicroscopesCmd; }
        }

        private void AssociateMicroscopesImpl()
        {
            // The lists are rebuilt and a commit is forced only when the editor was accepted; a
            // cancel leaves profiles and lists as they were.
            if(DoAssociateMicroscopes(_helper.GetProfiles(), _container, Logger, "Associate Microscopes"))
            {
                RebuildCollections();
                _shouldCommitChanges = true;
            }
        }

        /// <summary>
        /// Static and internal, so it can be called without an instance: it snapshots each
        /// profile's association flags, shows the editor, writes accepted flags back by profile
        /// name and tracks the outcome under ustatsCategory.
        /// </summary>
        internal static bool DoAssociateMicroscopes(IEnumerable<InspectionProfile> profiles, IUnityContainer container, ILogger logger, string ustatsCategory)
        {
            // These hold one '1' or '0' per profile per type, before and after editing, and are
            // compared at the end to detect a real change.
            StringBuilder sbBefore = new StringBuilder();
            StringBuilder sbAfter = new StringBuilder();

            bool accepted = false;

            IList<ScopeAssociation> assocs = new List<ScopeAssociation>();
            // Profiles are sorted by name for the editor, and sbAfter is later built by walking
            // assocs in the same order as sbBefore.
            foreach (var profile in profiles.OrderBy(p => p.Name))
            {
                ScopeAssociation sa = new ScopeAssociation();
                sa.ProfileName = profile.Name;
                // Ten slots are read and written, indices 0 through 9 cast to MicroscopeType.
                // Example: a profile associated with types 0 and 2 adds "1010000000" to sbBefore.
                sa.Scopes = new bool[10];
                for (int i = 0; i < 10; i++)
                {
                    sa.Scopes[i] = profile.Metadata.IsAssociated[(MicroscopeType)i];
                    sbBefore.Append(sa.Scopes[i] ? "1" : "0");
                }
                assocs.Add(sa);
            }

            IProfileToMicAssociationEditorView view = container.Resolve<IProfileToMicAssociationEditorView>();
            // Show returning true means accept; the Scopes arrays in assocs are then taken as the
            // user's choices.
            if (view.Show(assocs))
            {
                logger.Debug("About to commit changes");
                // Profiles are looked up by name; ToDictionary throws if two profiles share a
                // name.
                var dic = profiles.ToDictionary(p => p.Name);
                foreach (var asso in assocs)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        // Every flag is overwritten, changed or not, and the same value is
                        // appended to sbAfter.
                        dic[asso.ProfileName].Metadata.IsAssociated[(MicroscopeType)i] = asso.Scopes[i];
                        sbAfter.Append(asso.Scopes[i] ? "1" : "0");
                    }
                }
                accepted = true;
            }
            else
            {
                logger.Debug("Changes NOT committed.");
            }

            // Track results.
            Dictionary<string, string> usdata = new Dictionary<string, string>();
            // "saved" records whether the editor was accepted.
            usdata.Add("saved", accepted ? "1" : "0");
            bool changed = false;
            if (accepted)
                changed = !MiscUtils.EqualsIgnoreCase(sbBefore.ToString(), sbAfter.ToString());
            usdata.Add("changed", changed ? "1" : "0");
            // The "Software Setup" event name is fixed, and the caller supplies the category.
            ActivityMonitor.Instance.TrackEvent("Software Setup", ustatsCategory, usdata, false);

            return accepted;
        }

        #endregion

        #region Import Profiles

        public ICATCommand ImportProfiles
        {
            get { return _importCmd; }
        }

        /// <summary>
        /// Picks .pro files, loads each into a profile, resolves name clashes with stored profiles,
        /// saves the survivors, rebuilds the lists, warns about profiles not associated with the
        /// current type and tracks the operation.
        /// </summary>
        private void ImportProfilesImpl()
        {
            string[] filenames = _container.Resolve<IFileDialogService>().GetOpenFilePaths(new FileDialogParams()
            {
                Filter = "Inspection Profile Files (*.pro)|*.pro",
            });
            // An empty selection returns without tracking anything.
            if (filenames.Length == 0)
                return;
            
            var data = new Dictionary<string, string>();
            // DateTime.ToBinary rendered as 16 uppercase hex digits; the same id is attached to
            // the main event and to every conflict sub-event of this import.
            var importOpId = DateTime.Now.ToBinary().ToString("X16", System.Globalization.CultureInfo.InvariantCulture);
            data.Add("importOpId", importOpId);
            var fileCnt = filenames.Length.ToInvariantString();
            data.Add("fileCnt", fileCnt);

            int skipped = 0;

            // Before doing anything else, try to get the profiles from files.
            // Skip files which don't correspond to a profile.
            var profilesFromFilesByName = new Dictionary<string, InspectionProfile>();
            // Each loaded name passes through this fixer before it becomes a key. Add throws on a
            // duplicate key, which would land in the catch and count the file as failed.
            var fixer2 = new DuplicateNameFixer(2);
            var failedFiles = new List<string>();
            foreach (var filename in filenames)
            {
                try
                {
                    // Any exception while reading the file or adding it is logged, and the file is
                    // recorded as failed; the rest still load.
                    InspectionProfile profile = new InspectionProfile(filename);
                    profile.Name = fixer2.Fix(profile.Name);
                    profilesFromFilesByName.Add(profile.Name, profile);
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Format("Error loading profile from file \"{0}\"", filename), ex);
                    failedFiles.Add(filename);
                }
            }

            // A single file gets a short message; several get a list of the failed file names
            // without their folders.
            if (failedFiles.Count > 0)
            {
                string msg;
                if (filenames.Length == 1)
                    msg = LocalizationExtensions.Localize("Failed to load profile from file.");
                else
                    msg = LocalizationExtensions.Localize("Failed to load the following profile files:") + "\r\n" + string.Join("\r\n", failedFiles.Select(f => Path.GetFileName(f)));
                _messageBoxSvc.Show(msg, EVTARA.FIT.Applications.MessageBoxResponse.Ok, EVTARA.FIT.Applications.MessageBoxType.Warning);
                data.Add("failCnt", failedFiles.Count.ToInvariantString());
                // When every file failed, the event is tracked and the import stops; a partial
                // failure continues with the files that loaded.
                if (failedFiles.Count == filenames.Length)
                {
                    ActivityMonitor.Instance.TrackEvent("Software Setup", "Import Profiles", data, false);
                    return;
                }
            }

            // Determine which profiles have file name conflicts.
            var existingProfilesByName = _helper.GetProfiles().ToDictionary(p => p.Name);
            // The conflicts are names present both in the store and among the imported profiles,
            // compared by the default string key equality.
            var profilesWithConflictingNames = existingProfilesByName.Keys.Intersect(profilesFromFilesByName.Keys).ToList();
            NameConflictResolution? repeatedResolution = null;
            for (int i = 0; i < profilesWithConflictingNames.Count; i++)
            {
                var name = profilesWithConflictingNames[i];
                // The suggested new name is made unique against stored names only.
                var fixedName = DuplicateNameFixer.FixSingleName(name, 2, existingProfilesByName.Keys);

                NameConflictResolution resolution;
                // The handler is asked per conflict until it sets RepeatResolution; after that,
                // later conflicts reuse that answer without raising or tracking.
                if (!repeatedResolution.HasValue)
                {
                    // The remaining count excludes the current conflict: with 3 conflicts, i = 0
                    // passes 2 and the last passes 0.
                    var args = RaiseImportFileConflict(name, fixedName, profilesWithConflictingNames.Count - i - 1);
                    resolution = args.Resolution;
                    if (args.RepeatResolution)
                        repeatedResolution = args.Resolution;

                    // Track resolution
                    var usdata = new Dictionary<string, string>();
                    usdata.Add("importOpId", importOpId);
                    usdata.Add("fileCnt", fileCnt);
                    usdata.Add("remCnt", (profilesWithConflictingNames.Count - i - 1).ToInvariantString());
                    usdata.Add("reso", args.Resolution.ToString());
                    ActivityMonitor.Instance.TrackEvent("Software Setup", "Import Profiles / Name Conflict", usdata, false);
                }
                else
                    resolution = repeatedResolution.Value;

                switch (resolution)
                {
                    case NameConflictResolution.Skip:
                        // Skip drops the file's profile and leaves the stored one untouched.
                        profilesFromFilesByName.Remove(name);
                        skipped++;
                        break;
                    case NameConflictResolution.Rename:
                        // A read-only imported profile cannot take the suggested name, so it is
                        // skipped with an error message.
                        if (profilesFromFilesByName[name].IsReadOnly)
                        {
                            string msg = string.Format("Cannot import \"{0}\" because it is a factory set profile and therefore cannot be renamed to \"{1}\".", name, fixedName);
                            _messageBoxSvc.Show(msg, EVTARA.FIT.Applications.MessageBoxResponse.Ok, EVTARA.FIT.Applications.MessageBoxType.Error);
                            profilesFromFilesByName.Remove(name);
                            skipped++;

                            // Track
                            var usdata = new Dictionary<string, string>();
                            usdata.Add("importOpId", importOpId);
                            usdata.Add("fileCnt", fileCnt);
                            usdata.Add("name", name);
                            ActivityMonitor.Instance.TrackEvent("Software Setup", "Import Profiles / Rename Read-only", usdata, false);
                        }
                        else
                            profilesFromFilesByName[name].Name = fixedName;
                        break;
                    case NameConflictResolution.Replace:
                        // A read-only stored profile cannot be replaced, so the imported one is
                        // skipped instead.
                        if (existingProfilesByName[name].IsReadOnly)
                        {
                            string msg = string.Format("Cannot replace the existing profile \"{0}\" because it is factory set and therefore cannot be ovewritten.", name);
                            _messageBoxSvc.Show(msg, EVTARA.FIT.Applications.MessageBoxResponse.Ok, EVTARA.FIT.Applications.MessageBoxType.Error);
                            profilesFromFilesByName.Remove(name);
                            skipped++;

                            // Track
                            var usdata = new Dictionary<string, string>();
                            usdata.Add("importOpId", importOpId);
                            usdata.Add("fileCnt", fileCnt);
                            usdata.Add("name", name);
                            ActivityMonitor.Instance.TrackEvent("Software Setup", "Import Profiles / Overwrite Read-only", usdata, false);
                        }
                        else
                        {
                            // The imported profile takes the stored one's UID, and the stored
                            // object copies its contents; the imported profile is still saved in
                            // the loop below.
                            profilesFromFilesByName[name].MatchUID(existingProfilesByName[name]);
                            existingProfilesByName[name].CopyFrom(profilesFromFilesByName[name], true);
                        }
                        break;
                    case NameConflictResolution.CancelAll:
                        // CancelAll returns before any profile is saved and before the final
                        // import event is tracked.
                        return;
                }
            }

            // Everything was skipped or cancelled, so there is nothing to save.
            if (profilesFromFilesByName.Count == 0)
                return;

            bool showNaWarning = false;

            // Maps each stored UID to its name; ToDictionary throws if two stored profiles share a
            // UID.
            var profileByUid = existingProfilesByName.Values.ToDictionary(p => p.UID, p => p.Name);
            foreach (var profileFromFile in profilesFromFilesByName.Values)
            {
                var profile = profileFromFile;
                // A copy is used when the UID is 0 or belongs to a stored profile with another
                // name. Example: importing "B" with UID 7 while "A" holds UID 7 saves a Duplicate
                // of "B" with its metadata copied over.
                if ((profileByUid.ContainsKey(profile.UID) && profileByUid[profile.UID] != profile.Name) || profile.UID == 0)
                {
                    var newProfile = profile.Duplicate();
                    newProfile.Metadata.CopyFrom(profile.Metadata);
                    profile = newProfile;
                }

                // Recording the UID lets later files in the same import see it as taken.
                profileByUid[profile.UID] = profile.Name; 

                // Every imported profile is flagged through AuxInfo before saving.
                profile.Metadata.AuxInfo.Set("IsModified", true); // Mark profile as modified.
                _helper.SaveProfile(profile);

                // A profile not associated with the current type appears in neither list, so the
                // user is warned once after saving.
                if (!profile.Metadata.IsAssociated[SelectedMicroscopeType])
                    showNaWarning = true;
            }

            RebuildCollections();

            if (showNaWarning)
            {
                // The resource key depends on how many profiles were imported: more than one uses
                // the plural message.
                string message = profilesFromFilesByName.Count > 1 ? "ProfileNotAssociatedWarning2" : "ProfileNotAssociatedWarning1";
                message = LocalizationExtensions.Localize(message, MicroscopeUtils.GetFCProShortName(SelectedMicroscopeType));
                _messageBoxSvc.Show(message);

                // Track
                ActivityMonitor.Instance.TrackEvent("Software Setup", "Import Profiles / Warn Not Associated", "", false);
            }

            // importCnt is files selected minus conflicts skipped. Example: 5 files with 1 skipped
            // reports "4".
            data.Add("importCnt", (filenames.Length - skipped).ToInvariantString());
            ActivityMonitor.Instance.TrackEvent("Software Setup", "Import Profiles", data, false);
        }

        public event EventHandler<NameConflictEventArgs> ImportProfileConflict;
        /// <summary>
        /// With no subscriber, Replace is chosen and repeated, so later conflicts replace silently.
        /// </summary>
        private NameConflictEventArgs RaiseImportFileConflict(string fileName, string fileNameRenamed, int remainingConflictCount)
        {
            NameConflictEventArgs args = new NameConflictEventArgs(fileName, fileNameRenamed, remainingConflictCount);
            if (ImportProfileConflict != null)
                ImportProfileConflict(this, args);
            else
            {
                args.Resolution = NameConflictResolution.Replace;
                args.RepeatResolution = true;
            }

            return args;
        }

        #endregion

        #region Export Profiles

        public ICATCommand ExportProfiles
        {
            get { return _exportCmd; }
        }

        /// <summary>
        /// Lets the user pick profiles and a folder, maps each profile to a .pro path, resolves
        /// clashes with files already on disk, writes the files and tracks counts and errors.
        /// </summary>
        private void ExportProfilesImpl()
        {
            var chooser = _container.Resolve<IItemsChooserView<InspectionProfile>>();

            var filterLeftCollection = _helper.GetProfiles().OrderBy(p => p.Name);
            IEnumerable<InspectionProfile> selectedProfiles;

            // Show returns false when the selection is cancelled, and nothing is tracked.
            if (!chooser.Show(LocalizationExtensions.Localize("Select Profiles"), true, filterLeftCollection, out selectedProfiles))
                return;

            string destFolder = _container.Resolve<IFileDialogService>().ChooseFolder();
            // A null folder means the folder dialog was cancelled.
            if (destFolder == null)
                return;

            var data = new Dictionary<string, string>();
            var exportOpId = DateTime.Now.ToBinary().ToString("X16", System.Globalization.CultureInfo.InvariantCulture);
            data.Add("exportOpId", exportOpId);
            // profCnt is the total number of stored profiles, while selCnt counts only the chosen
            // ones.
            var profCnt = _helper.GetProfiles().Count().ToInvariantString();
            data.Add("profCnt", profCnt);
            var selCnt = selectedProfiles.Count().ToInvariantString();
            data.Add("selCnt", selCnt);

            int exported = 0;
            int errors = 0;

            var profilesByFilename = new Dictionary<string, InspectionProfile>();
            try
            {
                foreach (var profile in selectedProfiles)
                {
                    // Paths are keys, so two profiles whose safe names give the same path keep
                    // only the later profile.
                    string filename = BuildSafeProfilePath(profile.Name, destFolder);
                    profilesByFilename[filename] = profile;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error building safe file paths for exporting profiles", ex);
                string message = string.Format(LocalizationExtensions.Localize("ProfileImportFailedError") + "\r\n\r\n{0}", ex.Message);
                _messageBoxSvc.Show(message, EVTARA.FIT.Applications.MessageBoxResponse.Ok, EVTARA.FIT.Applications.MessageBoxType.Warning);
                data.Add("ex", ex.Message);
                ActivityMonitor.Instance.TrackEvent("Software Setup", "Export Profiles / Error", data, false);
                return;
            }

            // Conflicts here are target paths that already exist on disk, not names in the store.
            var filenamesWithConflicts =
                profilesByFilename.Keys.Where(f => File.Exists(f)).ToList();
            NameConflictResolution? repeatedResolution = null;
            for (int i = 0; i < filenamesWithConflicts.Count; i++)
            {
                var filename = filenamesWithConflicts[i];
                // The renamed path is computed up front so the handler can show it as the
                // suggestion.
                var fixedFilename = DuplicateNameFixer.FixFile(filename, 2);

                NameConflictResolution resolution;
                if (!repeatedResolution.HasValue)
                {
                    var args = RaiseExportFileConflict(Path.GetFileName(filename), Path.GetFileName(fixedFilename), filenamesWithConflicts.Count - i - 1);
                    resolution = args.Resolution;
                    if (args.RepeatResolution)
                        repeatedResolution = args.Resolution;

                    // Track resolution
                    var usdata = new Dictionary<string, string>();
                    usdata.Add("exportOpId", exportOpId);
                    usdata.Add("profCnt", profCnt);
                    usdata.Add("selCnt", selCnt);
                    usdata.Add("remCnt", (filenamesWithConflicts.Count - i - 1).ToInvariantString());
                    usdata.Add("reso", args.Resolution.ToString());
                    ActivityMonitor.Instance.TrackEvent("Software Setup", "Export Profiles / Name Conflict", usdata, false);
                }
                else
                    resolution = repeatedResolution.Value;
                
                // Replace keeps the entry so the existing file is overwritten; CancelAll and any
                // unlisted value return before anything is written.
                switch (resolution)
                {
                    case NameConflictResolution.Skip:
                        profilesByFilename.Remove(filename);
                        break;
                    case NameConflictResolution.Rename:
                        var profile = profilesByFilename[filename];
                        profilesByFilename.Remove(filename);
                        // Rename moves the profile to the suggested path.
                        profilesByFilename[fixedFilename] = profile;
                        break;
                    case NameConflictResolution.CancelAll:
                        return;
                    case NameConflictResolution.Replace:
                        break;
                    default:
                        return;
                }
            }

            foreach (var pair in profilesByFilename)
            {
                string filename = pair.Key;
                var profile = pair.Value;
                try
                {
                    // The counter is increased before the write is attempted.
                    exported++;
                    profile.WriteToFile(filename);
                }
                catch (Exception ex)
                {
                    errors++;
                    Logger.Error(string.Format("Error exporting profile \"{0}\" to path \"{1}\".", profile.Name, filename), ex);
                    // {0} in the localized text takes the profile name and {1} the exception
                    // message.
                    string message = string.Format(LocalizationExtensions.Localize("ProfileImportFailedError2") + "\r\n\r\n{1}", profile.Name, ex.Message);
                    _messageBoxSvc.Show(message, EVTARA.FIT.Applications.MessageBoxResponse.Ok, EVTARA.FIT.Applications.MessageBoxType.Warning);
                    var usdata = new Dictionary<string, string>();
                    usdata.Add("exportOpId", exportOpId);
                    usdata.Add("ex", ex.Message);
                    ActivityMonitor.Instance.TrackEvent("Software Setup", "Export Profiles / Error", usdata, false);
                }
            }

            data.Add("expCnt", exported.ToInvariantString());
            data.Add("errCnt", errors.ToInvariantString());
            ActivityMonitor.Instance.TrackEvent("Software Setup", "Export Profiles", data, false);
        }

        public event EventHandler<NameConflictEventArgs> ExportProfileConflict;
        /// <summary>
        /// Same default as import: with no subscriber, existing files are replaced for every
        /// conflict.
        /// </summary>
        private NameConflictEventArgs RaiseExportFileConflict(string fileName, string fileNameRenamed, int remainingConflictCount)
        {
            NameConflictEventArgs args = new NameConflictEventArgs(fileName, fileNameRenamed, remainingConflictCount);
            if (ExportProfileConflict != null)
                ExportProfileConflict(this, args);
            else
            {
                args.Resolution = NameConflictResolution.Replace;
                args.RepeatResolution = true;
            }

            return args;
        }

        private string BuildSafeProfilePath(string profileName, string destFolder)
        {
            // Replace unsupported characters.
            string filename = FCProCore.ToSafeFileName(profileName);
            // The safe profile name plus ".pro" inside the chosen folder.
            string profilePath = Path.Combine(destFolder, filename + ".pro");
            
            // Check to see if the path exceeds 240 characters.
            const int MAX_PATH_LENGTH = 240;
            // Example: a 250-character path gives removeLength 10, so the file name loses its last
            // 10 characters and the path becomes 240.
            if (profilePath.Length > MAX_PATH_LENGTH)
            {
                Logger.Debug("Path to long. Truncating profile name to avoid the problem.");
                // Truncate the filename to make room for a possibly longer suffix.
                int removeLength = profilePath.Length - MAX_PATH_LENGTH;
                filename = filename.Substring(0, filename.Length - removeLength);

                // Ensure the new file name is unique.
                int suffix = 0;
                // The folder's .pro names are read, and a hexadecimal counter (0, 1, 2, ...) is
                // appended while the name is found among them.
                var existingNames = Directory.GetFiles(destFolder, "*.pro").Select(f => Path.GetFileName(f)).ToList();
                while (existingNames.Contains(filename))
                    filename = filename + (suffix++).ToString("X");
                profilePath = Path.Combine(destFolder, filename + ".pro");
            }

            // Paths of 240 characters or fewer come back unchanged.
            return profilePath;
        }
        #endregion
    }
}
