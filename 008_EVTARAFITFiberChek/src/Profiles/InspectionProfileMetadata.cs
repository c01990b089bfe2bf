/*
 * Holds, for one inspection profile, a flag pair and a sort index per microscope type, plus a
 * snapshot taken at each commit that RevertChanges copies back. Clone and CopyFrom move the three
 * indexers, the aux property bag and the new/copy flags together, while the name state stays on
 * the shared parent profile. ReadFrom and WriteTo use one layout that must stay in step: a type
 * count, then associated, active and sort index for each type, then the property bag.
 */
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Profiles
{
    /// <summary>
    /// Per microscope type activation, association and sort order of an inspection profile, with the
    /// state last committed so that uncommitted changes can be reverted.
    /// </summary>
    public class InspectionProfileMetadata : ProfileMetadata
    {
        /// <summary>
        /// Shared, not copied, by Clone, so every snapshot points at the same profile, and a revert
        /// never restores the name.
        /// </summary>
        private readonly InspectionProfile _parent;
        /// <summary>
        /// Null until the first CommitChanges, so until then RevertChanges leaves the metadata
        /// unchanged.
        /// </summary>
        private InspectionProfileMetadata _committed;

        internal InspectionProfileMetadata(InspectionProfile parent)
        {
            _parent = parent;
            IsActive = new MicroscopeTypeIndexer<bool>();
            IsAssociated = new MicroscopeTypeIndexer<bool>();
            SortIndex = new MicroscopeTypeIndexer<int>();
        }

        public override IIndexer<MicroscopeType, bool> IsActive { get; protected set; }
        public override IIndexer<MicroscopeType, bool> IsAssociated { get; protected set; }
        public override IIndexer<MicroscopeType, int> SortIndex { get; protected set; }

        public override bool NameChanged
        {
            get { return _parent.OriginalName != _parent.Name; }
        }

        public override void CommitChanges()
        {
            _parent.OriginalName = _parent.Name;
            IsNewProfile = false;
            IsCopy = false;
            // The snapshot is taken after the flags are cleared, so a later revert keeps
            // IsNewProfile and IsCopy false.
            _committed = (InspectionProfileMetadata)Clone();
        }

        public override void RevertChanges()
        {
            if (_committed != null)
            {
                // Copies into this object's own indexers, so _committed stays a separate snapshot
                // and can be reverted to again.
                CopyFrom(_committed);
            }
        }

        public override ProfileMetadata Clone()
        {
            var clone = new InspectionProfileMetadata(_parent);
            clone.CopyFrom(this);
            return clone;
        }

        public override void CopyFrom(ProfileMetadata other)
        {
            // Throws InvalidCastException when other is another ProfileMetadata subclass, or when
            // its indexers are not MicroscopeTypeIndexer instances.
            var source = (InspectionProfileMetadata)other;
            ((MicroscopeTypeIndexer<bool>)IsActive).CopyFrom((MicroscopeTypeIndexer<bool>)source.IsActive);
            ((MicroscopeTypeIndexer<bool>)IsAssociated).CopyFrom((MicroscopeTypeIndexer<bool>)source.IsAssociated);
            ((MicroscopeTypeIndexer<int>)SortIndex).CopyFrom((MicroscopeTypeIndexer<int>)source.SortIndex);
            _propertyBag.CopyFrom(source.AuxInfo);
            IsNewProfile = source.IsNewProfile;
            IsCopy = source.IsCopy;
        }

        internal void ReadFrom(ProfileStreamReader reader)
        {
            // The position i becomes the MicroscopeType, so the saved order must follow the enum's
            // numbering. With a smaller count, the later types keep the values they already had.
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                // Same per-type order as WriteTo: associated, active, sort index. Swapping any two
                // would misread every later byte.
                IsAssociated[(MicroscopeType)i] = reader.ReadBoolean();
                IsActive[(MicroscopeType)i] = reader.ReadBoolean();
                SortIndex[(MicroscopeType)i] = reader.ReadInt32();
            }
            _propertyBag.CopyFrom(reader.ReadPropertyBag());
        }

        internal void WriteTo(ProfileStreamWriter writer)
        {
            // The count this build knows is written first, so a reader can loop over exactly the
            // entries stored.
            writer.Write(MicroscopeTypeIndexer<int>.Count);
            for (int i = 0; i < MicroscopeTypeIndexer<int>.Count; i++)
            {
                writer.Write(IsAssociated[(MicroscopeType)i]);
                writer.Write(IsActive[(MicroscopeType)i]);
                writer.Write(SortIndex[(MicroscopeType)i]);
            }
            // The bag comes last, matching the final read in ReadFrom.
            writer.Write(AuxInfo);
        }
    }
}
