/*
 * Builds an SCFConnectorDefinition from a connector definition by copying its name, fiber type,
 * grid size and spacing and its fiber flags, and taking the file handle from its "SCFHandle" aux
 * entry. The metadata's UID and version are then added to the new definition's AuxInfo.
 */
namespace EVTARA.FIT.FiberChek.Application.Connectors
{
	using System.Collections.ObjectModel;

	using EVTARA.FIT.DotNetCommons;
	using EVTARA.FIT.DotNetCommons.Collections;
	using EVTARA.FIT.FiberChek.Connectors;
	using EVTARA.FIT.SmartClassFiber;

	public static class ConnectorsExtensions
    {
        public static SCFConnectorDefinition ToSCFDefinition(this IConnectorDefinition connDef)
        {
			// ReadOnlyCollection wraps the source fiber list instead of copying it, so later edits
			// to connDef.Fibers show through in the result.
			var scfDef = new SCFConnectorDefinition
				{
					Name = connDef.Name, 
					FiberType = connDef.FiberType.ToInvariantString(),
					ColumnCount = connDef.ColumnCount,
					RowCount = connDef.RowCount,
					ColumnSpacingUM = connDef.ColumnSpacingUM,
					RowSpacingUM = connDef.RowSpacingUM,
					Fibers = new ReadOnlyCollection<bool>(connDef.Fibers),
                    FileHandle = connDef.AuxInfo.Get("SCFHandle")
				};

			scfDef.AuxInfo.Add("UID", connDef.Metadata.UID.ToString("D"));
            scfDef.AuxInfo.Add("Version", connDef.Metadata.Version.ToInvariantString());
			return scfDef;
        }
    }
}
