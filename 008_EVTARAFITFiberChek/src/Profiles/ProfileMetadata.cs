/*
 * Abstract profile metadata that keeps per-microscope-type flags and sort order, supports commit
 * or revert of edits and cloning or copying, and carries a property bag for unstructured extra
 * data.
 */
using System.IO;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Profiles
{
    /// <summary>
    /// Derives from IOException, so callers that catch IOException also catch this.
    /// </summary>
    internal class OutdatedProfileFormatException : IOException
    {
        public OutdatedProfileFormatException(string message)
            : base(message)
        {
        }
    }

    public abstract class ProfileMetadata: ICopyable<ProfileMetadata>
    {
        protected PropertyBag _propertyBag = new PropertyBag();  // Holds any other unstructured, unspecified data

        public abstract IIndexer<MicroscopeType, bool> IsActive { get; protected set; }
        public abstract IIndexer<MicroscopeType, bool> IsAssociated { get; protected set; }
        public abstract IIndexer<MicroscopeType, int> SortIndex { get; protected set; }
        public abstract void CommitChanges();
        public abstract void RevertChanges();
        public abstract bool NameChanged { get; }

        public virtual bool IsNewProfile { get; internal set; }
        public virtual bool IsCopy { get; internal set; }

        public abstract ProfileMetadata Clone();
        public abstract void CopyFrom(ProfileMetadata other);

        // Allows 3rd party services to save data in a profile. This data will not be readable in Profile Manager.
        public virtual IPropertyBag AuxInfo { get { return _propertyBag; } }
    }
}
