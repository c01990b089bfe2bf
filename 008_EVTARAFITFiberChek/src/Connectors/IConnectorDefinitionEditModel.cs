using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.FiberChek.Connectors
{
	/// <summary>
	/// The Editable part of the ConnectorDefinition.
	/// Note: This is implemented by FiberChek-Desktop's Connector definition
	/// to enable the definition of new profiles right on the device.
	/// </summary>
	public interface IConnectorDefinitionEditModel: IConnectorDefinition
	{
		//------------------------
		//----Editable Properties
        //------------------------
		/// <summary>
		/// Name of the FiberType Layout e.g. SMA
		/// </summary>
		new string Name { set; }

		/// <summary>
		/// FiberType of connector defintion
		/// </summary>
		new FiberType FiberType { set; }

		/// <summary>
		/// Number of Layout fibers for a defined Layout
		/// </summary>
		new int ColumnCount { set; }

		/// <summary>
		/// Number of Layout rows for defined Layout
		/// </summary>
		new int RowCount { set; }

		/// <summary>
		/// Layout fiber spacing (metres)
		/// </summary>
		new double ColumnSpacingUM { set; }

		/// <summary>
		/// Layout row spacing (metres)
		/// </summary>
		new double RowSpacingUM { set; }

		/// <summary>
		/// Which fiber positions in the defintion actually exist
		/// </summary>
		new System.Collections.ObjectModel.ReadOnlyCollection<bool> Fibers { set; }


	}
}
