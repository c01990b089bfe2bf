using System;

namespace EVTARA.FIT.FiberChek.Connectors
{
	/// <summary>
	/// UID and version of a connector definition.
	/// </summary>
	public class ConnectorDefinitionMetadata : IConnectorDefinitionMetadata
	{
		public ConnectorDefinitionMetadata(Guid uid, int version)
		{
			UID = uid;
			Version = version;
		}

		public Guid UID { get; private set; }

		public int Version { get; private set; }

		public void IncrementVersion()
		{
			Version++;
		}
	}
}
