/*
 * Describes a fiber connector as a grid of rows and columns, with spacing in micrometres,
 * per-fiber flags and extra key-value info.
 */
using System.Collections.Generic;

namespace EVTARA.FIT.SmartClassFiber
{
	public class SCFConnectorDefinition
	{
		/// <summary>
		/// The constructor creates this empty and the setter is private, so outside code adds
		/// entries rather than replacing the dictionary.
		/// </summary>
		public IDictionary<string, string> AuxInfo
		{
			get;
			private set;
		}

		public string Name { get; set; }

		public string FiberType { get; set; }

		public int ColumnCount { get; set; }

		public int RowCount { get; set; }

		public double ColumnSpacingUM { get; set; }

		public double RowSpacingUM { get; set; }

		public System.Collections.ObjectModel.ReadOnlyCollection<bool> Fibers { get; set; }

		public string FileHandle { get; set; }

		public SCFConnectorDefinition()
		{
			AuxInfo = new Dictionary<string, string>();
		}
	}
}
