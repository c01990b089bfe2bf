using System.Collections.Generic;

using EVTARA.FIT.FiberChek.Connectors;

namespace EVTARA.FIT.FiberChek.Application.Connectors
{
	/// <summary>
	/// Interface for objects that load/save connector definitions.
	/// </summary>
	public interface IConnectorDefinitionStore
	{
		/// <summary>
		/// Gets all connector definitions.
		/// </summary>
		IEnumerable<IConnectorDefinition> GetConnectorDefinitions();

		/// <summary>
		/// Commits changes to the saved, edited, and deleted connector definitions.
		/// </summary>
		void CommitChanges(
            IEnumerable<IConnectorDefinition> savedConnectors,
            IEnumerable<IConnectorDefinition> deletedConnectors);
	}
}
