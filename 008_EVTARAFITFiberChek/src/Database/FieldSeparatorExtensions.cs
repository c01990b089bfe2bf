namespace EVTARA.FIT.FiberChek.Database
{
	/// <summary>
	/// The text each field separator stands for
	/// </summary>
	public static class FieldSeparatorExtensions
	{
		/// <summary>
		/// The text placed between the fields of a generated name
		/// </summary>
		public static string StringValue(this FieldSeparator separator)
		{
			switch (separator)
			{
				case FieldSeparator.Dot:
					return ".";
				case FieldSeparator.Dash:
					return "-";
				case FieldSeparator.Underscore:
					return "_";
				case FieldSeparator.Space:
					return " ";
				default:
					return string.Empty;
			}
		}
	}
}
