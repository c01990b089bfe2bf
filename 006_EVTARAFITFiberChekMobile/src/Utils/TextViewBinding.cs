using System;
using Android.Widget;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Mobile.Utils
{
	/// <summary>
	/// Binds a text view to a property of a model: the view shows the property's value and follows its changes (in
	/// OneWayToSource mode, only those that the view's own text did not cause); the text typed in or set goes to the
	/// property (unless the mode is OneWay) as it changes, or, when not updateOnTextChanged, when the view loses the
	/// focus. Derived bindings convert numbers.
	/// </summary>
	public class TextViewBinding : IDisposable
	{
		private PropertyAccessor<object> _accessor;
		private TextView _textView;
		private bool _isShowingValue;
		private bool _isUpdatingSource;
		private readonly bool _showsOwnChanges;

		public TextViewBinding(object source, string propertyPath, TextView textView,
			PropertyBinderMode mode = PropertyBinderMode.TwoWay, bool updateOnTextChanged = true)
		{
			_accessor = new PropertyAccessor<object>(source, propertyPath);
			_textView = textView;
			_showsOwnChanges = mode != PropertyBinderMode.RightToLeft;
			ShowValue(_accessor.Value);
			_accessor.ValueChanged += accessor_ValueChanged;
			if (mode != PropertyBinderMode.LeftToRight)
			{
				if (updateOnTextChanged)
					_textView.AfterTextChanged += textView_AfterTextChanged;
				else
					_textView.FocusChange += textView_FocusChange;
			}
		}

		protected virtual object LeftToRightConversion(object value)
		{
			return MiscUtils.TryToString(value);
		}

		protected virtual object RightToLeftConversion(object value)
		{
			return value;
		}

		private void ShowValue(object value)
		{
			var text = LeftToRightConversion(value) as string ?? "";
			if (_textView.Text == text)
				return;
			_isShowingValue = true;
			_textView.Text = text;
			_isShowingValue = false;
		}

		private void accessor_ValueChanged(object value)
		{
			if (_isUpdatingSource && !_showsOwnChanges)
				return;
			if (UIApp.IsMainThread())
				ShowValue(value);
			else
				UIApp.BeginInvokeOnUIThread(() => { if (_textView != null) ShowValue(value); });
		}

		private void UpdateSource()
		{
			if (_isShowingValue || _accessor == null)
				return;
			_isUpdatingSource = true;
			_accessor.Value = RightToLeftConversion(_textView.Text);
			_isUpdatingSource = false;
		}

		private void textView_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
		{
			UpdateSource();
		}

		private void textView_FocusChange(object sender, Android.Views.View.FocusChangeEventArgs e)
		{
			if (!e.HasFocus)
				UpdateSource();
		}

		public void Dispose()
		{
			if (_textView != null)
			{
				_textView.AfterTextChanged -= textView_AfterTextChanged;
				_textView.FocusChange -= textView_FocusChange;
			}
			_textView = null;
			if (_accessor != null)
			{
				_accessor.ValueChanged -= accessor_ValueChanged;
				_accessor.Dispose();
			}
			_accessor = null;
		}
	}
}
