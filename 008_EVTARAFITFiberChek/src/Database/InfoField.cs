using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Database
{
	/// <summary>
	/// One named field of the user info (company, job ID, a custom field...): its value, and whether and where
	/// it takes part in generated report file names.
	/// </summary>
	public class InfoField : INotifyPropertyChanged
	{
		private string _name;
		private string _value;
		private bool _isActive;
		private int _sortIndex;

		public InfoField()
		{
			IsValidFileNameField = true;
		}

		public InfoField(string name, string value, bool isValidFileNameField)
		{
			_name = name;
			_value = value;
			IsValidFileNameField = isValidFileNameField;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string Name
		{
			get { return _name; }
			set { _name = value; RaisePropertyChanged("Name"); }
		}

		public string Value
		{
			get { return _value; }
			set { _value = value; RaisePropertyChanged("Value"); }
		}

		/// <summary>
		/// Whether the field is part of generated report file names.
		/// </summary>
		public bool IsActive
		{
			get { return _isActive; }
			set { _isActive = value; RaisePropertyChanged("IsActive"); }
		}

		/// <summary>
		/// Position of the field in generated report file names.
		/// </summary>
		public int SortIndex
		{
			get { return _sortIndex; }
			set { _sortIndex = value; RaisePropertyChanged("SortIndex"); }
		}

		/// <summary>
		/// Whether the field may be part of generated report file names.
		/// </summary>
		public bool IsValidFileNameField { get; private set; }

		public override string ToString()
		{
			return Name;
		}

		private void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
