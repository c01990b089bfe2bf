using System;

namespace EVTARA.FIT.FiberChek.Connectors
{
	/// <summary>
	/// Metadata used for profiles, used to determine if a definition has
	/// been changed.
	/// </summary>
	public interface IConnectorDefinitionMetadata
	{
		/// <summary>
		/// UID of the profile
		/// </summary>
		Guid UID { get; }

		/// <summary>
		/// Version of the profile
		/// </summary>
		int Version { get; }

		/// <summary>
		/// Called when connector definition changes to increment verison number.
		/// </summary>
		void IncrementVersion();
	}
}
