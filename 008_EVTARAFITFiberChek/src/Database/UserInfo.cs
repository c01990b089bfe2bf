/*
 * Holds the user info as named fields: sixteen standard fields, a list of custom fields of any
 * length, and a fiber ID. Each standard field lives in a dictionary keyed by its property name,
 * and its changes are raised as PropertyChanged for that property. Edits to any custom field are
 * raised as "CustomFields", and fiber ID changes as "FiberID". Adding and removing custom fields
 * raise their own events. Collections are handed out as new lists, so callers cannot change the
 * internal ones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;

namespace EVTARA.FIT.FiberChek.Database
{
	/// <summary>
	/// Job and operator information stored with inspection results: the standard fields, up to the user's
	/// custom fields, and the fiber ID.
	/// </summary>
	public class UserInfo : IUserInfo
	{
		/// <summary>
		/// Names of the standard fields, in their default file name order.
		/// </summary>
		public static readonly string[] StandardFieldNames = new string[]
		{
			"Company", "Customer", "Location", "Operator", "Operator ID", "Job ID", "Cable ID", "Connector ID", "Fiber ID", "Tray/Slot",
			"Address", "Job Comments", "Test Comments", "EIN", "Company Logo", "Field Separator",
		};

		// the properties that hold the standard fields, in the order of their names
		private static readonly string[] StandardPropertyNames = new string[]
		{
			"Company", "Customer", "Location", "Operator", "OperatorID", "JobID", "CableID", "ConnectorID", "FiberIDName", "TraySlot",
			"Address", "JobComments", "TestComments", "EIN", "CompanyLogo", "FieldSeparator",
		};

		// the standard fields that may not be part of a report file name
		private static readonly string[] NonFileNameFields = new string[] { "Address", "Job Comments", "Test Comments", "EIN", "Company Logo", "Field Separator" };

		/// <summary>
		/// Keyed by property name, such as "JobID", while each field's Name holds the display name,
		/// such as "Job ID".
		/// </summary>
		private readonly Dictionary<string, InfoField> _standardFields = new Dictionary<string, InfoField>();
		private readonly List<InfoField> _customFields = new List<InfoField>();
		private readonly FiberID _fiberID = new FiberID();

		public UserInfo()
		{
			// The two name arrays run in parallel, so index i gives both the display name and the
			// property of the same field. The index i also becomes the default file name position,
			// so Company sorts at 0 and Field Separator at 15.
			for (int i = 0; i < StandardFieldNames.Length; i++)
			{
				string name = StandardFieldNames[i];
				InfoField field = new InfoField(name, string.Empty, !NonFileNameFields.Contains(name));
				field.SortIndex = i;
				string propertyName = StandardPropertyNames[i];
				// propertyName is declared inside the loop, so each handler captures its own
				// field's name; a change to the Job ID field is raised as "JobID".
				field.PropertyChanged += (sender, e) => RaisePropertyChanged(propertyName);
				_standardFields.Add(propertyName, field);
			}
			// By default, fields are separated by a space and the fiber ID name is active in file
			// names; every other field starts empty and inactive.
			FieldSeparatorField.Value = " ";
			FiberIDNameField.IsActive = true;
			_fiberID.PropertyChanged += (s, e) => RaisePropertyChanged("FiberID");
		}

		/// <summary>
		/// Reads the user info of an inspection summary sent by a microscope.
		/// </summary>
		public UserInfo(XmlDocument document) : this()
		{
			// When the document has no InspectionSummary root, summary is null and NodeText gives
			// empty text for every field read below.
			XmlNode summary = document.SelectSingleNode("/InspectionSummary");
			Company = NodeText(summary, "Company");
			Address = NodeText(summary, "Address");
			Customer = NodeText(summary, "Customer");
			Location = NodeText(summary, "Location");
			Operator = NodeText(summary, "Operator");
			OperatorID = NodeText(summary, "OperatorID");
			JobID = NodeText(summary, "JobID");
			CableID = NodeText(summary, "CableID");
			// The summary names this element "Connector"; fields not read here, such as TraySlot,
			// keep their defaults.
			ConnectorID = NodeText(summary, "Connector");
			FiberIDName = NodeText(summary, "FiberID");
			JobComments = NodeText(summary, "JobComments");
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public event EventHandler CustomFieldAdded;

		public event EventHandler CustomFieldRemoved;

		public string Company { get { return Get("Company"); } set { Set("Company", value); } }
		public string Address { get { return Get("Address"); } set { Set("Address", value); } }
		public string CompanyLogo { get { return Get("CompanyLogo"); } set { Set("CompanyLogo", value); } }
		public string Customer { get { return Get("Customer"); } set { Set("Customer", value); } }
		public string Location { get { return Get("Location"); } set { Set("Location", value); } }
		public string Operator { get { return Get("Operator"); } set { Set("Operator", value); } }
		public string OperatorID { get { return Get("OperatorID"); } set { Set("OperatorID", value); } }
		public string JobID { get { return Get("JobID"); } set { Set("JobID", value); } }
		public string CableID { get { return Get("CableID"); } set { Set("CableID", value); } }
		public string ConnectorID { get { return Get("ConnectorID"); } set { Set("ConnectorID", value); } }
		public string FiberIDName { get { return Get("FiberIDName"); } set { Set("FiberIDName", value); } }
		public string JobComments { get { return Get("JobComments"); } set { Set("JobComments", value); } }
		public string TraySlot { get { return Get("TraySlot"); } set { Set("TraySlot", value); } }

		public FiberID FiberID
		{
			get { return _fiberID; }
		}

		IFiberID IUserInfo.FiberID
		{
			get { return _fiberID; }
		}

		public InfoField FieldSeparatorField { get { return _standardFields["FieldSeparator"]; } }
		public InfoField FiberIDNameField { get { return _standardFields["FiberIDName"]; } }
		public InfoField TestCommentsField { get { return _standardFields["TestComments"]; } }
		public InfoField EINField { get { return _standardFields["EIN"]; } }

		/// <summary>
		/// The standard fields followed by the custom fields.
		/// </summary>
		public IEnumerable<InfoField> Fields
		{
			// The standard fields come before the custom ones. The InfoField objects are shared,
			// so editing one taken from this list edits the user info.
			get { return _standardFields.Values.Concat(_customFields).ToList(); }
		}

		public IEnumerable<InfoField> CustomFields
		{
			get { return _customFields.ToList(); }
		}

		public IEnumerable<string> GetCustomFieldNames()
		{
			return _customFields.Select(f => f.Name).ToList();
		}

		public string GetCustomFieldValue(string fieldName)
		{
			InfoField field = FindCustomField(fieldName);
			return (field != null) ? field.Value : null;
		}

		public void SetCustomFieldValue(string fieldName, string fieldValue)
		{
			InfoField field = FindCustomField(fieldName);
			if (field != null)
			{
				field.Value = fieldValue;
			}
		}

		public void AddCustomField(string fieldName, string fieldValue)
		{
			AddCustomField(new InfoField(fieldName, fieldValue, true));
		}

		public void AddCustomField(InfoField field)
		{
			// No check for a duplicate name is made, so FindCustomField only ever reaches the
			// first field with a given name.
			field.PropertyChanged += customField_PropertyChanged;
			_customFields.Add(field);
			if (CustomFieldAdded != null)
			{
				CustomFieldAdded(this, EventArgs.Empty);
			}
		}

		public void RemoveCustomField(string fieldName)
		{
			InfoField field = FindCustomField(fieldName);
			if (field != null)
			{
				// Unsubscribing stops later edits to the removed field from being raised as
				// "CustomFields".
				field.PropertyChanged -= customField_PropertyChanged;
				_customFields.Remove(field);
				if (CustomFieldRemoved != null)
				{
					CustomFieldRemoved(this, EventArgs.Empty);
				}
			}
		}

		public void RemoveAllCustomFields()
		{
			// GetCustomFieldNames returns a copy, so removing fields inside the loop is allowed.
			// With two fields named "X", the name appears twice and each pass removes the first
			// match, leaving none.
			foreach (string name in GetCustomFieldNames())
			{
				RemoveCustomField(name);
			}
		}

		private InfoField FindCustomField(string fieldName)
		{
			return _customFields.FirstOrDefault(f => f.Name == fieldName);
		}

		private string Get(string fieldName)
		{
			// This is only called with the fixed property names; any other key would throw
			// KeyNotFoundException.
			return _standardFields[fieldName].Value;
		}

		private void Set(string fieldName, string value)
		{
			_standardFields[fieldName].Value = value;
		}

		private void customField_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			RaisePropertyChanged("CustomFields");
		}

		private void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private static string NodeText(XmlNode parent, string name)
		{
			// SelectSingleNode with a bare name finds a direct child element; an absent element
			// gives empty text rather than null.
			XmlNode node = (parent != null) ? parent.SelectSingleNode(name) : null;
			return (node != null) ? node.InnerText : string.Empty;
		}
	}
}
