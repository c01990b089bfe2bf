using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.FiberChek.Connectors
{
	/// <summary>
	/// Connector definition as stored on a device (a SmartClass Fiber connector file).
	/// The UID and version travel in the file's extra keys; the file handle is kept as the "SCFHandle" extended property.
	/// </summary>
	public class ConnectorDefinition : IConnectorDefinition
	{
		private Dictionary<string, string> _auxInfo;

		/// <summary>
		/// Creates the definition from a connector file read from the device.
		/// </summary>
		public ConnectorDefinition(SCFConnectorDefinition scfConn)
		{
			Name = scfConn.Name;
			FiberType = scfConn.FiberType.TryParseEnum<FiberType>(true);
			ColumnCount = scfConn.ColumnCount;
			RowCount = scfConn.RowCount;
			ColumnSpacingUM = scfConn.ColumnSpacingUM;
			RowSpacingUM = scfConn.RowSpacingUM;
			Fibers = scfConn.Fibers ?? new ReadOnlyCollection<bool>(new bool[0]);

			_auxInfo = new Dictionary<string, string>(scfConn.AuxInfo);
			string uid, version;
			_auxInfo.TryGetValue("UID", out uid);
			_auxInfo.TryGetValue("Version", out version);
			_auxInfo.Remove("UID");
			_auxInfo.Remove("Version");
			if (scfConn.FileHandle != null)
			{
				_auxInfo["SCFHandle"] = scfConn.FileHandle;
			}

			Guid guid;
			Metadata = new ConnectorDefinitionMetadata(Guid.TryParse(uid, out guid) ? guid : Guid.Empty, version.TryParseInt(0));
			AuxInfo = new DotNetCommons.Collections.ReadOnlyDictionary<string, string>(_auxInfo);
		}

		/// <summary>
		/// Creates a copy of another definition under a new UID and version.
		/// </summary>
		public ConnectorDefinition(IConnectorDefinition other, Guid uid, int version)
		{
			Name = other.Name;
			FiberType = other.FiberType;
			ColumnCount = other.ColumnCount;
			RowCount = other.RowCount;
			ColumnSpacingUM = other.ColumnSpacingUM;
			RowSpacingUM = other.RowSpacingUM;
			Fibers = other.Fibers;

			_auxInfo = new Dictionary<string, string>(other.AuxInfo);
			Metadata = new ConnectorDefinitionMetadata(uid, version);
			AuxInfo = new DotNetCommons.Collections.ReadOnlyDictionary<string, string>(_auxInfo);
		}

		public string Name { get; private set; }

		public FiberType FiberType { get; private set; }

		public int ColumnCount { get; private set; }

		public int RowCount { get; private set; }

		public double ColumnSpacingUM { get; private set; }

		public double RowSpacingUM { get; private set; }

		public ReadOnlyCollection<bool> Fibers { get; private set; }

		public IConnectorDefinitionMetadata Metadata { get; private set; }

		public DotNetCommons.Collections.ReadOnlyDictionary<string, string> AuxInfo { get; private set; }

		/// <summary>
		/// Handle of the connector file on the device, or null when the definition was not read from one.
		/// </summary>
		public string SCFHandle
		{
			get
			{
				string handle;
				return _auxInfo.TryGetValue("SCFHandle", out handle) ? handle : null;
			}
		}
	}
}
