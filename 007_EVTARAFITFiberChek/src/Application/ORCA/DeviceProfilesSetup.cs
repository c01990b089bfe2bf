/*
 * Manages two side-by-side lists of inspection profiles for the microscope type selected in the
 * chooser: a left list backed by a PC profile store and a right list backed by a device store.
 * DoLoad wraps each store in its own ProfileSetupHelper, so it must run before the list getters,
 * copy handlers or commit overrides touch the helpers. Chooser events copy profiles between the
 * lists by name, either overwriting a same-named target after the user confirms or adding a clone
 * or duplicate. New, duplicate, edit and delete commits save through the matching helper and
 * rebuild both lists, and DoCommitChanges writes both helpers once anything has been flagged as
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Logging;
using Unity;

namespace EVTARA.FIT.FiberChek.Application.ORCA {
    public class DeviceProfilesSetup : ProfilesSetupBase {
        /// <summary>
        /// The raw stores are only kept here until DoLoad wraps them in helpers; all later reads
        /// and writes go through _pcHelper and _deviceHelper.
        /// </summary>
        private IProfileStore _pcStore = null;
        private IProfileStore _deviceStore = null;

        /// <summary>
        /// Null until DoLoad runs, and replaced with fresh helpers on every DoLoad.
        /// </summary>
        protected ProfileSetupHelper _pcHelper;
        protected ProfileSetupHelper _deviceHelper;

        public DeviceProfilesSetup(IProfileStore pcStore, IProfileStore deviceStore, IUnityContainer container, IMessageBoxServiceEx msgBoxSvc, IRuntimePropertyScope runtimeProperties,
            IEventScope eventSvc, ILoggerFactory loggerFactory)
            : base(container, msgBoxSvc, runtimeProperties, eventSvc, loggerFactory, false) {
            _pcStore = pcStore;
            _deviceStore = deviceStore;

            // Moving between the lists is not supported, copying is.
            _chooser.MoveLeft.AddIsSupportedStrategy(new StrategyChain<bool>() { BaseValue = false });
            _chooser.MoveRight.AddIsSupportedStrategy(new StrategyChain<bool>() { BaseValue = false });
            _chooser.CopyLeft.AddIsSupportedStrategy(new StrategyChain<bool>() { BaseValue = true });
            _chooser.CopyRight.AddIsSupportedStrategy(new StrategyChain<bool>() { BaseValue = true });

            // The up and down queries only veto a move when a left item is selected; otherwise
            // they leave e.Value alone so the chooser's own answer stands.
            _chooser.QueryCanMoveUp += chooser_QueryCanMoveUp;
            _chooser.QueryCanMoveDown += chooser_QueryCanMoveDown;
            _chooser.OnCopyLeft += chooser_OnCopyLeft;
            _chooser.OnCopyRight += chooser_OnCopyRight;
        }

        private void chooser_QueryCanMoveUp(object sender, QueryEventArgs<bool?> e) {
            // If there is no selection on the right then we will be moving a left item
            if (_chooser.LeftSelectedItem != null) {
                e.Value = false; // can not move
            }
        }

        private void chooser_QueryCanMoveDown(object sender, QueryEventArgs<bool?> e) {
            // If there is no selection on the right then we will be moving a left item
            if (_chooser.LeftSelectedItem != null) {
                e.Value = false; // can not move
            }
        }

        /// <summary>
        /// The chooser passes the right-hand profile in e.Value and reads e.Value back: a profile
        /// to add to the left list, or null to add nothing.
        /// </summary>
        private void chooser_OnCopyLeft(object sender, QueryEventArgs<InspectionProfile> e) {
            Logger.Trace("");
            // Copy from right to left
            InspectionProfile rightProfile = e.Value;

            // Check to see if there is one with the same name
            InspectionProfile leftProfile = _chooser.LeftItems.Where(p => { return p.Name == rightProfile.Name; }).ToArray().FirstOrDefault();
            if (leftProfile != null) {
                // A readonly profile can not be overwritten, so alert the user
                if (leftProfile.IsReadOnly) {
                    var caption = MiscUtils.FormatAux("CannotOverwriteProfileWarning".Localize(), rightProfile.Name);
                    _messageBoxSvc.Show(caption, MessageBoxResponse.Close, MessageBoxType.Information);
                }
                // If user OK's then overwrite profile and mark it as modified
                else if (_messageBoxSvc.Show(MiscUtils.FormatAux("OverwriteProfileWarning_1".Localize(), rightProfile.Name), MessageBoxResponse.OK | MessageBoxResponse.Cancel, MessageBoxType.Information) == MessageBoxResponse.OK) {
                    leftProfile.CopyFrom(rightProfile, true);
                    leftProfile.Metadata.AuxInfo.Set("IsModified", true);
                    // An in-place overwrite adds or removes nothing, so the chooser may not see a
                    // collection change; this flag makes DoCommitChanges write anyway.
                    _shouldCommitChanges = true;
                }
                // Fail the copy as we don't need to create a new profile, we just overwrote the existing one (or the user canceled that),
                e.Value = null;
                return;
            }
            // Otherwise, add a copy of the profile
            InspectionProfile profile = null;
            // A read-only source is cloned; a writable one is duplicated and its per-type sort
            // indices are copied, so a source at SortIndex 3 for a type lands at 3 on the left
            // too.
            if (rightProfile.IsReadOnly) {
                profile = rightProfile.Clone(true);
            }
            else {
                profile = rightProfile.Duplicate();
                foreach (var mt in Enum.GetValues(typeof (MicroscopeType))) {
                    profile.Metadata.SortIndex[(MicroscopeType) mt] = rightProfile.Metadata.SortIndex[(MicroscopeType) mt];
                }
            }
            profile.Metadata.AuxInfo.Set("IsModified", true);
            // Registering the copy with the PC helper, not just returning it, is what gets it
            // saved when DoCommitChanges calls _pcHelper.CommitChanges.
            _pcHelper.AddProfile(profile);
            e.Value = profile; // Set new profile that should be added to left collection
        }

        private void chooser_OnCopyRight(object sender, QueryEventArgs<InspectionProfile> e) {
            Logger.Trace("");
            // Copy from left to right
            InspectionProfile leftProfile = e.Value;

            // Check to see if there is one with the same name
            InspectionProfile rightProfile = _chooser.RightItems.Where(p => { return p.Name == leftProfile.Name; }).ToArray().FirstOrDefault();
            if (rightProfile != null) {
                if (rightProfile.IsReadOnly) {
                    // Unlike the left-hand path, the name is passed straight to Localize here
                    // rather than through MiscUtils.FormatAux.
                    var caption = "CannotOverwriteProfileWarning_2".Localize(leftProfile.Name);
                    _messageBoxSvc.Show(caption, MessageBoxResponse.Close, MessageBoxType.Information);
                }
                // If user OK's then overwrite profile and mark it as modified
                else if (_messageBoxSvc.Show(MiscUtils.FormatAux("OverwriteProfileWarning_2".Localize(), leftProfile.Name), MessageBoxResponse.OK | MessageBoxResponse.Cancel, MessageBoxType.Information) == MessageBoxResponse.OK) {
                    rightProfile.CopyFrom(leftProfile, true, false);
                    rightProfile.Metadata.AuxInfo.Set("IsModified", true);
                    // Make every associated microscope type active
                    foreach (var mt in Enum.GetValues(typeof (MicroscopeType))) {
                        if (rightProfile.Metadata.IsAssociated[(MicroscopeType) mt]) {
                            rightProfile.Metadata.IsActive[(MicroscopeType) mt] = true;
                        }
                    }
                    _shouldCommitChanges = true;
                }
                // Fail the copy as we don't need to create a new profile, we just overwrote the existing one (or the user canceled that),
                e.Value = null;
                return;
            }

            InspectionProfile profile = null;
            if (leftProfile.IsReadOnly) {
                profile = leftProfile.Clone(true);
            }
            else {
                profile = leftProfile.Duplicate();
                foreach (var mt in Enum.GetValues(typeof (MicroscopeType))) {
                    if (profile.Metadata.IsAssociated[(MicroscopeType) mt]) {
                        profile.Metadata.IsActive[(MicroscopeType) mt] = true;
                    }
                }
            }
            profile.Metadata.AuxInfo.Set("IsModified", true);
            _deviceHelper.AddProfile(profile);
            e.Value = profile;
            // After the new profile is added, the chooser reapplies its right-list ordering for
            // the current microscope type so the device sort indices follow the list.
            _chooser.ApplyRightSortIndices(_chooser.SelectedMicroscopeType);
        }

        protected override void DoLoad() {
            _pcHelper = new ProfileSetupHelper(_pcStore);
            _deviceHelper = new ProfileSetupHelper(_deviceStore);
            // The read-only flags below are set after the rebuild, on the helper's profile
            // objects; CanViewProfile, CanEditProfile and CanDeleteProfile all read IsReadOnly.
            RebuildCollections();

            // Device profiles named in the pre-171 list are read-only
            var pre171Profiles = FCProCore.DB.GetPre171ProfileNames();

            foreach (var deviceProfile in _deviceHelper.GetProfiles()) {
                if (pre171Profiles.Contains(deviceProfile.Name)) {
                    deviceProfile.IsReadOnly = true;
                }
            }
        }

        protected override IEnumerable<InspectionProfile> GetLeftProfiles() {
            var mt = _chooser.SelectedMicroscopeType;
            var profiles = _pcHelper.GetProfiles().Where(p => { return p.Metadata.IsAssociated[mt]; }).ToList();

            // Active profiles come first, then inactive ones, each ordered by SortIndex and then
            // name; for example, active B(2) and A(2) plus inactive C(0) give A, B, C.
            IOrderedEnumerable<InspectionProfile> ordered = profiles.Where(p => { return p.Metadata.IsActive[mt]; }).OrderBy(p => { return p.Metadata.SortIndex[mt]; }).ThenBy(p => { return p.Name; });
            IOrderedEnumerable<InspectionProfile> orderedNoSelection = profiles.Where(p => { return !p.Metadata.IsActive[mt]; }).OrderBy(p => { return p.Metadata.SortIndex[mt]; }).ThenBy(p => { return p.Name; });
            return ordered.Concat(orderedNoSelection);
        }

        protected override IEnumerable<InspectionProfile> GetRightProfiles() {
            var mt = _chooser.SelectedMicroscopeType;
            // The right list has no active/inactive split: associated profiles are ordered by
            // SortIndex and then name.
            return _deviceHelper.GetProfiles().Where(p => { return p.Metadata.IsAssociated[mt]; }).OrderBy(p => { return p.Metadata.SortIndex[mt]; }).ThenBy(p => { return p.Name; });
        }

        protected override bool CanNewProfile() {
            return true;
        }

        protected override bool CanDuplicateProfile() {
            return SelectedProfile != null;
        }

        protected override bool CanViewProfile() {
            // View is offered only for read-only profiles and edit only for writable ones, so any
            // selected profile gets exactly one of the two.
            return SelectedProfile != null && SelectedProfile.IsReadOnly;
        }

        protected override bool CanEditProfile() {
            return SelectedProfile != null && !SelectedProfile.IsReadOnly;
        }

        protected override bool CanDeleteProfile() {
            if (SelectedProfile == null) {
                return false;
            }
            // A right (i.e. Device) profile can be deleted even when readonly.
            return !SelectedProfile.IsReadOnly || IsRightProfile(SelectedProfile);
        }

        protected override void OnCommitNewProfile(InspectionProfile profile) {
            var mt = _chooser.SelectedMicroscopeType;
            profile.Metadata.IsAssociated[mt] = true;
            profile.Metadata.IsActive[mt] = true;
            // Int16.MaxValue (32767) sorts after any smaller index, so a new profile lands at the
            // end of the right list, tied only with others at 32767 and then ordered by name.
            profile.Metadata.SortIndex[mt] = Int16.MaxValue;
            _deviceHelper.SaveProfile(profile);
            RebuildCollections();
            _chooser.RightSelectedItem = profile;
        }

        protected override void OnCommitDuplicateProfile(InspectionProfile original, InspectionProfile profile) {
            Logger.Trace("");
            // Every microscope type is reset, not just the selected one, so the duplicate sorts
            // last under each type until the list is reordered.
            foreach (var mt in Enum.GetValues(typeof (MicroscopeType))) {
                profile.Metadata.SortIndex[(MicroscopeType) mt] = Int16.MaxValue;
            }

            // The original's list decides which store receives the duplicate; if the original is
            // in neither list, nothing is saved but the lists are still rebuilt.
            if (IsLeftProfile(original)) {
                _pcHelper.SaveProfile(profile);
            }
            else if (IsRightProfile(original)) {
                _deviceHelper.SaveProfile(profile);
                _chooser.ApplyRightSortIndices(_chooser.SelectedMicroscopeType);
            }
            RebuildCollections();
            // Selection is decided after the rebuild, by which list now holds the new profile; if
            // it is in neither, the selection is left unchanged.
            if (IsLeftProfile(profile)) {
                _chooser.LeftSelectedItem = profile;
            }
            else if (IsRightProfile(profile)) {
                _chooser.RightSelectedItem = profile;
            }
        }

        protected override void OnCommitEditProfile(InspectionProfile profile) {
            Logger.Trace("");
            // An edit is saved back to the store of the list that holds the profile, then
            // reselected there once the lists are rebuilt.
            if (IsLeftProfile(profile)) {
                _pcHelper.SaveProfile(profile);
            }
            else if (IsRightProfile(profile)) {
                _deviceHelper.SaveProfile(profile);
            }
            RebuildCollections();

            if (IsLeftProfile(profile)) {
                _chooser.LeftSelectedItem = profile;
            }
            else if (IsRightProfile(profile)) {
                _chooser.RightSelectedItem = profile;
            }
        }

        protected override void OnCommitDeleteProfile(InspectionProfile profile) {
            Logger.Trace("");
            if (IsLeftProfile(profile)) {
                _pcHelper.DeleteProfile(profile);
            }
            else if (IsRightProfile(profile)) {
                _deviceHelper.DeleteProfile(profile);
                // Removing a device profile leaves a gap in the right ordering, so the indices are
                // reapplied before the rebuild.
                _chooser.ApplyRightSortIndices(_chooser.SelectedMicroscopeType);
            }
            RebuildCollections();
            // Sets the commit flag for deletes too, so both stores are written even if the chooser
            // reports no change.
            _shouldCommitChanges = true;
        }

        protected override string GetMgrType() {
            // The prefix is added only when the device store object also implements IOrcaDevice;
            // any other store gets an empty string.
            return (_deviceStore is IOrcaDevice) ? "OLP-82 " : "";
        }

        protected override string[] GetExistingNames() {
            // Names come from the device helper only when the selected profile is the right-list
            // selection; any other case uses the PC names.
            return SelectedProfile == _chooser.RightSelectedItem ? _deviceHelper.ExistingNames : _pcHelper.ExistingNames;  
        }
        
        protected override void DoCommitChanges() {
            // Nothing is written unless the chooser saw a collection change or a handler here set
            // _shouldCommitChanges, and nothing is written once the setup is closed.
            if (_chooser.CollectionsChanged || _shouldCommitChanges) {
                // Don't commit if the setup was closed
                if (!IsClosed) { 
                    _pcHelper.CommitChanges();
                    // Make sure any right profiles that are associated are active
                    foreach (var p in _chooser.RightItems) {
                        foreach (var mt in Enum.GetValues(typeof (MicroscopeType))) {
                            if (p.Metadata.IsAssociated[(MicroscopeType) mt]) {
                                p.Metadata.IsActive[(MicroscopeType) mt] = true;
                            }
                        }
                    }
                    _deviceHelper.CommitChanges();
                }
            }
        }
    }
}
