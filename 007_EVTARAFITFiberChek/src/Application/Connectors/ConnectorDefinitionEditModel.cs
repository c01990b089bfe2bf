using System.Collections.ObjectModel;

using EVTARA.FIT.FiberChek.Connectors;

namespace EVTARA.FIT.FiberChek.Application.Connectors
{
    /// <summary>
    /// A connector definition being edited in the connector definitions setup: a copy of a stored one,
    /// which keeps that one's metadata (UID) so the store replaces it when the changes are committed.
    /// </summary>
    public class ConnectorDefinitionEditModel : IConnectorDefinitionEditModel
    {
        public ConnectorDefinitionEditModel(IConnectorDefinition source)
        {
            Metadata = source.Metadata;
            AuxInfo = source.AuxInfo;
            CopyFrom(source);
        }

        public string Name { get; set; }

        public FiberType FiberType { get; set; }

        public int ColumnCount { get; set; }

        public int RowCount { get; set; }

        public double ColumnSpacingUM { get; set; }

        public double RowSpacingUM { get; set; }

        public ReadOnlyCollection<bool> Fibers { get; set; }

        public IConnectorDefinitionMetadata Metadata { get; private set; }

        public DotNetCommons.Collections.ReadOnlyDictionary<string, string> AuxInfo { get; private set; }

        /// <summary>
        /// Takes the other definition's layout and name; the metadata stays this one's.
        /// </summary>
        public void CopyFrom(IConnectorDefinition other)
        {
            Name = other.Name;
            FiberType = other.FiberType;
            ColumnCount = other.ColumnCount;
            RowCount = other.RowCount;
            ColumnSpacingUM = other.ColumnSpacingUM;
            RowSpacingUM = other.RowSpacingUM;
            Fibers = other.Fibers;
        }
    }
}
