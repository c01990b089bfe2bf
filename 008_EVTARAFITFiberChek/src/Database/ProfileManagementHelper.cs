using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Profiles;

namespace EVTARA.FIT.FiberChek.Database
{
    /// <summary>
    /// This is the class that provides the ability to make potentially mulitple changes to inspection
    /// profiles and either save or discard them all as needed.
    /// </summary>
    [Obsolete("To be removed")]
    public class ProfileManagementHelper
    {
        private List<InspectionProfile> m_deletedProfiles = new List<InspectionProfile>();

        private List<InspectionProfile>
            m_profiles;

        private Dictionary<string, InspectionProfile> m_namesMap;
        private bool m_closed;
        private bool m_committedMetadataChanges;

        /// <summary>
        /// Creates a profile helper object.
        /// </summary>
        public ProfileManagementHelper(IEnumerable<InspectionProfile> profiles)
        {
            m_profiles = new List<InspectionProfile>(profiles);
            m_namesMap = m_profiles.ToDictionary(p => p.Name);
        }

        /// <summary>
        /// Gets the profiles managed by this object. These objects may be modified and used as input to <see
        /// cref="SaveImmediately"/> and <see cref="MarkForDeletion"/>.
        /// </summary>
        public IEnumerable<InspectionProfile> Profiles
        {
            get
            {
                CheckAccess();
                return m_profiles;
            }
        }

        /// <summary>
        /// Gets the profile with the given name, or null if there is no profile with that name.
        /// </summary>
        public InspectionProfile this[string name]
        {
            get { return m_namesMap.Get(name); }
        }

        internal event EventHandler Closed;

        /// <summary>
        /// Saves the profile immediately to disk. This includes not only the rules of the profile but also its
        /// associated metadata (name, creation date, etc.).
        /// </summary>
        /// <remarks>
        /// This is done even if <see cref="CommitChanges"/> has not been called. Also, calling <see
        /// cref="CommitChanges"/> will not save the metadata again if this is called afterward.
        /// </remarks>
        public void SaveImmediately(InspectionProfile profile)
        {
            CheckAccess();
            foreach (var deletedProfile in m_deletedProfiles.Where(p => p.Name == profile.Name).ToList())
            {
                FCProCore.App.FCPDatabase.DeleteProfile(deletedProfile);
                m_deletedProfiles.Remove(deletedProfile);
            }
            if (profile.OriginalName.IsNullOrEmpty())
            {
                m_profiles.Add(profile);
                m_namesMap[profile.Name] = profile;
                if (!profile.Metadata.IsCopy)
                {
                    profile.Metadata.CommitChanges();
                }
            }
            else if (profile.OriginalName != profile.Name)
            {
                m_namesMap.Remove(profile.OriginalName);
                m_namesMap[profile.Name] = profile;
            }
            FCProCore.App.FCPDatabase.SaveInspectionProfile(profile);
        }

        /// <summary>
        /// Marks a profile to be deleted the next time <see cref="CommitChanges"/> is called.
        /// </summary>
        public void MarkForDeletion(InspectionProfile profile)
        {
            CheckAccess();
            if (!m_deletedProfiles.Contains(profile))
            {
                m_deletedProfiles.Add(profile);
                m_profiles.Remove(profile);
                m_namesMap.Remove(profile.Name);
            }
        }

        /// <summary>
        /// Saves to disk any changes in the profile data and performs any profile deletions marked via <see
        /// cref="MarkForDeletion"/>. After this call, the "Changes" property of any metadata associated with profiles
        /// in <see cref="Profiles"/> will be <see cref="ProfileChanges.None"/>.
        /// </summary>
        public void CommitChanges()
        {
            CheckAccess();
            m_committedMetadataChanges = true;
            foreach (var p in Profiles)
            {
                p.Metadata.CommitChanges();
            }
            foreach (var p in m_deletedProfiles)
            {
                FCProCore.App.FCPDatabase.DeleteProfile(p);
            }
            m_deletedProfiles.Clear();
            FCProCore.App.FCPDatabase.SaveProfilesToDisk();
        }

        private void CheckAccess()
        {
            if (m_closed)
            {
                throw new InvalidOperationException("This ProfileManagementHelper is closed.");
            }
        }

        /// <summary>
        /// Reverts any metadata changes not saved by the profile management helper. This does not
        /// revert changes to profile rules, nor does it revert changes to metadata if 
        /// <see cref="CommitChanges"/> has been called.
        /// </summary>
        public void Close()
        {
            if (!m_closed)
            {
                if (!m_committedMetadataChanges)
                {
                    foreach (var p in Profiles.Concat(m_deletedProfiles))
                    {
                        p.Metadata.RevertChanges();
                    }
                }
                m_closed = true;
                if (Closed != null)
                {
                    Closed(this, EventArgs.Empty);
                }
            }
        }
    }
}
