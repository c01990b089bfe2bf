using System.Collections.Generic;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Database
{
	/// <summary>
	/// Job and operator information stored with inspection results
	/// </summary>
	public interface IUserInfo : INotifyPropertyChanged
	{
		string Company { get; set; }
		string Address { get; set; }
		string CompanyLogo { get; set; }
		string Customer { get; set; }
		string Location { get; set; }
		string Operator { get; set; }
		string OperatorID { get; set; }
		string JobID { get; set; }
		string CableID { get; set; }
		string ConnectorID { get; set; }
		string FiberIDName { get; set; }
		string JobComments { get; set; }
		string TraySlot { get; set; }
		IFiberID FiberID { get; }
		InfoField FieldSeparatorField { get; }

		/// <summary>
		/// Get an enumeration of the name of all custom fields.
		/// </summary>
		/// <returns>An enumeration of field names</returns>
		IEnumerable<string> GetCustomFieldNames();

		/// <summary>
		/// Get the value of a custom field
		/// </summary>
		/// <param name="fieldName">The name of the field to get the value of</param>
		/// <returns>Value of the field</returns>
		string GetCustomFieldValue(string fieldName);

		/// <summary>
		/// Set the value of a custom field
		/// </summary>
		/// <param name="fieldName">The name of the field to set the value of</param>
		/// <param name="fieldValue">The new value of the field</param>
		void SetCustomFieldValue(string fieldName, string fieldValue);

		/// <summary>
		/// Add a new custom field
		/// </summary>
		/// <param name="fieldName">The name of the field to add</param>
		/// <param name="fieldValue">The initial value of the new field</param>
		void AddCustomField(string fieldName, string fieldValue);

		/// <summary>
		/// Removes an existing custom field
		/// </summary>
		/// <param name="fieldName">The name of the field to remove</param>
		void RemoveCustomField(string fieldName);
	}
}
