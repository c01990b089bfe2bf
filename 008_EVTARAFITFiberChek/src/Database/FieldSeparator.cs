namespace EVTARA.FIT.FiberChek.Database
{
	/// <summary>
	/// Separator placed between the fields of a generated name
	/// </summary>
	public enum FieldSeparator
	{
		Dot = 0,
		Dash = 1,
		Underscore = 2,
		Space = 3,
		None = 4,
	}
}
