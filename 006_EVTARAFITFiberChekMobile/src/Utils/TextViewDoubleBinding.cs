using Android.Widget;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications;

namespace EVTARA.FIT.FiberChek.Mobile.Utils
{
	public class TextViewDoubleBinding : TextViewBinding
	{
		public TextViewDoubleBinding(object source, string propertyPath, TextView textView, PropertyBinderMode mode, bool updateOnTextChanged = false)
			: base(source, propertyPath, textView, mode, updateOnTextChanged)
		{
		}

		protected override object LeftToRightConversion (object value)
		{
			return MiscUtils.TryToString(value);
		}

		protected override object RightToLeftConversion (object value)
		{
			// 2038389 [Content localization] conversion of number value from a localized string that uses comma as a decimal separator is incorrect
			return MiscUtils.TryParseDouble(MiscUtils.TryToString(value));
		}
	}
}
