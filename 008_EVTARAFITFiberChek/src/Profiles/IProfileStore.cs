using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using EVTARA.FIT.FiberChek.Microscopes;
using System.Collections;


namespace EVTARA.FIT.FiberChek.Profiles
{
    /// <summary>
    /// Persistance layer for profile model objects.
    /// Methods use DescriptorType to determine if changes are for models or reference objects
    /// </summary>
    public interface IProfileStore
    {
        // Take the list of all profile models that implement IProfile and treat that as the
        // complete picture when applying changes
        IEnumerable<InspectionProfile> GetProfiles();

        // event for commit action
        event EventHandler ChangesCommitted;

        void CommitChanges(IEnumerable<InspectionProfile> savedProfiles, IEnumerable<InspectionProfile> deletedProfiles);
    }
}
