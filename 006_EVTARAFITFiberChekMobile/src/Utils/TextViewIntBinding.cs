/*
 * Binds an int property to a TextView: values are shown as strings, and edited text is parsed back
 * to an int with 0 passed as the fallback, e.g. "42" gives 42.
 */
using Android.Widget;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Mobile.Utils
{
	public class TextViewIntBinding : TextViewBinding
	{
		public TextViewIntBinding(object source, string propertyPath, TextView textView,
			PropertyBinderMode mode, bool updateOnTextChanged = false) : base(source, propertyPath, textView, mode, updateOnTextChanged)
		{
		}

		protected override object LeftToRightConversion(object value)
		{
			return MiscUtils.TryToString(value);
		}

		protected override object RightToLeftConversion(object value)
		{
			return MiscUtils.TryParseInt(MiscUtils.TryToString(value), 0);
		}
	}
}
