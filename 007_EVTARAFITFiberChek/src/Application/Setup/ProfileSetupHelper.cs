/*
 * Keeps an editable working copy of every profile from an underlying store and writes the edits
 * back into the original objects on commit. The constructor reads the store once, keeping the
 * originals by UID and a clone of each under the same UID; callers only ever see and edit the
 * clones. Deletions are gathered by name, and added profiles are tracked apart. CommitChanges
 * copies every clone back into its original and passes originals, new profiles and deletions to
 * the store, while SaveProfile does this at once for a single profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons;

using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    public class ProfileSetupHelper : IProfileStore, IDisposable
    {
        #region Fields
        private bool _disposed;
        private IProfileStore _sourceStore;
        private Dictionary<long, InspectionProfile> _sourceMap;
        private Dictionary<long, InspectionProfile> _copyMap;
        private IDictionary<string, List<InspectionProfile>> _deletedProfiles;
        private List<InspectionProfile> _addedProfiles;
        #endregion

        /// <summary>
        /// Names of the working set: clones and added profiles, minus any that were deleted.
        /// </summary>
        public string[] ExistingNames
        {
            get
            {
                return _copyMap.Values.Select(p => p.Name).ToArray();
            }
        }

        public ProfileSetupHelper(IProfileStore sourceStore)
        {
            _sourceStore = sourceStore; // note: _sourceStore will be cleared on disposal

            var sourceProfiles = _sourceStore.GetProfiles();
            // Mapping from profile ID to profile
            _sourceMap = sourceProfiles.ToDictionary(p => p.UID);
            // Both maps throw on duplicate UIDs; each clone keeps its original's UID, which is how
            // edits are matched back to originals later.
            _copyMap = sourceProfiles.Select(p => p.Clone(true)).ToDictionary(p => p.UID);
            _deletedProfiles = new AutoAddDictionary<string, List<InspectionProfile>>();
            _addedProfiles = new List<InspectionProfile>();
        }

        /// <summary>
        /// Removes the profile from the working set only; the store is not touched until a save or
        /// commit.
        /// </summary>
        public void DeleteProfile(InspectionProfile profile)
        {
            _deletedProfiles[profile.Name].Add(profile);
            _copyMap.Remove(profile.UID);
        }

        /// <summary>
        /// Writes one profile straight to the store, together with every deleted profile recorded
        /// under the same name, which are passed as deletions.
        /// </summary>
        public void SaveProfile(InspectionProfile profile)
        {
            var deletedItems = new List<InspectionProfile>();
            if (_deletedProfiles.ContainsKey(profile.Name))
            {
                foreach (var p in _deletedProfiles[profile.Name])
                {
                    deletedItems.Add(p);
                }
            }
            if (!_copyMap.ContainsKey(profile.UID))
            {
                _copyMap.Add(profile.UID, profile);
                _addedProfiles.Add(profile);
            }

            var itemToSave = profile;
            // A profile that came from the store is saved as its original object, updated from the
            // edited copy and flagged IsModified; an unknown profile is saved as passed in.
            if (_sourceMap.ContainsKey(profile.UID))
            {
                var origItem = _sourceMap[profile.UID];
                origItem.CopyFrom(profile, false);   // Don't copy sort indices
                origItem.Metadata.AuxInfo.Set("IsModified", true);
                itemToSave = origItem;
            }

            _sourceStore.CommitChanges(new InspectionProfile[] { itemToSave }, deletedItems);
        }

        public IEnumerable<InspectionProfile> GetProfiles()
        {
            return _copyMap.Values.ToArray();
        }

        /// <summary>
        /// Raised only through the commit overloads, never by SaveProfile, which calls the store
        /// directly.
        /// </summary>
        public event EventHandler ChangesCommitted;

        public void CommitChanges(IEnumerable<InspectionProfile> savedProfiles, IEnumerable<InspectionProfile> deletedProfiles)
        {
            _sourceStore.CommitChanges(savedProfiles, deletedProfiles);
            if (ChangesCommitted != null)
            {
                ChangesCommitted(this, EventArgs.Empty);
            }
        }

        public void CommitChanges()
        {
            var deletedItems = new List<InspectionProfile>();
            foreach (var dl in _deletedProfiles.Values)
            {
                deletedItems.AddRange(dl);
            }

            var itemsToSave = new List<InspectionProfile>();
            foreach (var p in _copyMap.Values)
            {
                if (_sourceMap.ContainsKey(p.UID))
                {
                    var origItem = _sourceMap[p.UID];
                    // Here CopyFrom is called with true, whereas SaveProfile passes false.
                    origItem.CopyFrom(p, true);
                    itemsToSave.Add(origItem);
                }
                else
                {
                    // Must be a new measurement profile item
                    itemsToSave.Add(p);
                }
            }

            CommitChanges(itemsToSave, deletedItems);
        }

        /// <summary>
        /// Adds a profile to the working set without committing; a UID that is already present is
        /// ignored.
        /// </summary>
        public void AddProfile(InspectionProfile profile)
        {
            if (!_copyMap.ContainsKey(profile.UID))
            {
                _copyMap.Add(profile.UID, profile);
                _addedProfiles.Add(profile);
            }
        }
        #region IDisposable
        public void Dispose()
        {
            // After disposal the maps and the store reference are null, so the helper must not be
            // used again.
            if (_disposed) return;
            _disposed = true;

            _sourceMap.Clear();  // Don't dispose items which belong to FACTORY
            
            // Only clones made by this helper are disposed; profiles that came in through
            // AddProfile or SaveProfile are left undisposed.
            foreach (var p in _copyMap.Values.Except(_addedProfiles))
            {
                p.Dispose();
            }

            _copyMap.Clear();

            _addedProfiles.Clear();
            _deletedProfiles.Clear();

            _sourceMap = null;
            _copyMap = null;
            _deletedProfiles = null;
            _sourceStore = null;
        }
        #endregion
    }
}
