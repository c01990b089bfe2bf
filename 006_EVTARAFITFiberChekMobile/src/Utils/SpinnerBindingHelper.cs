using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.Widget;

namespace EVTARA.FIT.FiberChek.Mobile.Utils
{
	/// <summary>
	/// Gives a spinner whose rows show the given values a SelectedItem property (with change notification) that a
	/// PropertyBinder can bind to a model's property.
	/// </summary>
	public class SpinnerBindingHelper<T> : INotifyPropertyChanged, IDisposable
	{
		private Spinner _spinner;
		private IList<T> _values;

		public SpinnerBindingHelper(Spinner spinner, IList<T> values)
		{
			_spinner = spinner;
			_values = values;
			_spinner.ItemSelected += spinner_ItemSelected;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public T SelectedItem
		{
			get
			{
				int position = _spinner == null ? -1 : _spinner.SelectedItemPosition;
				return position >= 0 && position < _values.Count ? _values[position] : default(T);
			}
			set
			{
				if (_spinner != null)
					_spinner.SetSelection(_values.IndexOf(value));
			}
		}

		private void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs("SelectedItem"));
		}

		public void Dispose()
		{
			if (_spinner != null)
				_spinner.ItemSelected -= spinner_ItemSelected;
			_spinner = null;
		}
	}
}
