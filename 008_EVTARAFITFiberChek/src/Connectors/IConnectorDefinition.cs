using System.Collections.Generic;
using EVTARA.FIT.DotNetCommons.Collections;
using System.Collections.ObjectModel;

namespace EVTARA.FIT.FiberChek.Connectors
{
	/// <summary>
	/// Connector Definition, describe the pin map of a connector.
	/// 
	/// Conceptually it is a fileName of [Name], followed by a [RowCount] of rows and [ColumnCount]
	/// of columns of equSpaceRowPixel holes. Each row and column has a corresponding centre-line spacing
	/// defined by [RowSpacingUM] and [ColumnSpacingUM]. This will allow the rendering of the connector
	/// such that the aspect ratio is correct.
	/// 
	/// Definition has both immutable properties and editable propeties.
	/// 
	/// </summary>
	public interface IConnectorDefinition
	{
		#region Immutable Properties of Connector Definition
		// ===========================================
		// Immutable Properties of Connector Definition
		// ===========================================
		/// <summary>
		/// Name of the FiberType Layout e.g. SMA
		/// </summary>
		string Name { get; }
		
		/// <summary>
		/// FiberType of connector defintion
		/// </summary>
		FiberType FiberType { get; }

		/// <summary>
		/// Number of Layout equSpaceRowPixel holes for a defined Layout
		/// </summary>
		int ColumnCount { get; }

		/// <summary>
		/// Number of Layout rows for defined Layout
		/// </summary>
		int RowCount { get; }

		/// <summary>
		/// Layout equSpaceRowPixel hole spacing (metres)
		/// </summary>
		double ColumnSpacingUM { get; }

		/// <summary>
		/// Layout row spacing (metres)
		/// </summary>
		double RowSpacingUM { get; }

		/// <summary>
		/// Which fiber positions in the defintion actually exist
		/// (index = [row * columns + column])
		/// </summary>
		ReadOnlyCollection<bool> Fibers { get; }
		#endregion //Immutable Properties

		#region Metadata
		// =========================================
		// Metadata 
		// =========================================
		/// <summary>
		/// Connector Definition metadata (UID and version
		/// </summary>
		IConnectorDefinitionMetadata Metadata { get; }
		#endregion //Metadata

		#region Extended Properties
		/// <summary>
		/// A Dictionary of Extended properties and their corresponding values that can be used
		/// for storing additional configuration along with a connector profile.
		/// This can be used to denote specific additional configurations such
		/// as screen controls, microscope configurations and dialogs that etc..
		/// </summary>
		DotNetCommons.Collections.ReadOnlyDictionary<string, string> AuxInfo { get; }

		#endregion
	}
}
