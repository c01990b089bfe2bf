using System;

namespace EVTARA.FIT.Applications.Commanding
{
	/// <summary>
	/// Contains useful chaining functions
	/// <example>
	/// IStrategyChain<bool> enabler = new StrategyChain<bool>(ChainingFunctions.OR);
	/// </example>
	/// </summary>
	public static class ChainingFunctions
	{
		/// <summary>
		/// Returns the value of the Incoming parameter
		/// </summary>
		public static readonly Func<bool, bool, bool> PreviousValue = (b1, b2) => b1;

		/// <summary>
		/// Returns the value of the Base parameter
		/// </summary>
		public static readonly Func<bool, bool, bool> BaseValue = (b1, b2) => b2;

		/// <summary>
		/// ANDs the value of Incoming and Base parameters
		/// </summary>
		public static readonly Func<bool, bool, bool> AND = (b1, b2) => b1 & b2;

		/// <summary>
		/// ORs the value of Incoming and Base parameters
		/// </summary>
		public static readonly Func<bool, bool, bool> OR = (b1, b2) => b1 | b2;
	}
}
