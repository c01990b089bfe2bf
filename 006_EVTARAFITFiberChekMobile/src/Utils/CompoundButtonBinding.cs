using System;
using Android.Widget;
using EVTARA.FIT.Applications;

namespace EVTARA.FIT.FiberChek.Mobile.Utils
{
	/// <summary>
	/// Binds a check box (or switch) to a bool property of a model: it shows the property's value, and follows it
	/// unless the mode is OneWayToSource; checking it sets the property unless the mode is OneWay.
	/// </summary>
	public class CompoundButtonBinding : IDisposable
	{
		private PropertyAccessor<bool> _accessor;
		private CompoundButton _button;
		private bool _isShowingValue;

		public CompoundButtonBinding(object source, string propertyPath, CompoundButton button, PropertyBinderMode mode)
		{
			_accessor = new PropertyAccessor<bool>(source, propertyPath);
			_button = button;
			ShowValue(_accessor.Value);
			if (mode != PropertyBinderMode.RightToLeft)
				_accessor.ValueChanged += accessor_ValueChanged;
			if (mode != PropertyBinderMode.LeftToRight)
				_button.CheckedChange += button_CheckedChange;
		}

		private void ShowValue(object value)
		{
			_isShowingValue = true;
			_button.Checked = value is bool && (bool)value;
			_isShowingValue = false;
		}

		private void accessor_ValueChanged(object value)
		{
			if (UIApp.IsMainThread())
				ShowValue(value);
			else
				UIApp.BeginInvokeOnUIThread(() => { if (_button != null) ShowValue(value); });
		}

		private void button_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			if (!_isShowingValue && _accessor != null)
				_accessor.Value = e.IsChecked;
		}

		public void Dispose()
		{
			if (_button != null)
				_button.CheckedChange -= button_CheckedChange;
			_button = null;
			if (_accessor != null)
			{
				_accessor.ValueChanged -= accessor_ValueChanged;
				_accessor.Dispose();
			}
			_accessor = null;
		}
	}
}
