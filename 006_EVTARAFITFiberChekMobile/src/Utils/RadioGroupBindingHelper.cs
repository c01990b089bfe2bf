using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.Widget;

namespace EVTARA.FIT.FiberChek.Mobile.Utils
{
	/// <summary>
	/// Gives a radio group whose buttons (in order) stand for the given values a SelectedItem property (with change
	/// notification) that a PropertyBinder can bind to a model's property.
	/// </summary>
	public class RadioGroupBindingHelper<T> : INotifyPropertyChanged, IDisposable
	{
		private RadioGroup _group;
		private IList<T> _values;

		public RadioGroupBindingHelper(RadioGroup group, IList<T> values)
		{
			_group = group;
			_values = values;
			_group.CheckedChange += group_CheckedChange;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public T SelectedItem
		{
			get
			{
				if (_group == null)
					return default(T);
				for (int i = 0; i < _group.ChildCount && i < _values.Count; i++)
				{
					if (_group.GetChildAt(i).Id == _group.CheckedRadioButtonId)
						return _values[i];
				}
				return default(T);
			}
			set
			{
				int index = _values.IndexOf(value);
				if (_group != null && index >= 0 && index < _group.ChildCount)
					_group.Check(_group.GetChildAt(index).Id);
			}
		}

		private void group_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs("SelectedItem"));
		}

		public void Dispose()
		{
			if (_group != null)
				_group.CheckedChange -= group_CheckedChange;
			_group = null;
		}
	}
}
