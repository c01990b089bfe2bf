using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons.Collections
{
	/// <summary>
	/// used to restrict users from modifying arrays
	/// </summary>
	public interface IImmutableArray<T> : IEnumerable<T>
	{
		int Length { get; }

		T this[int index] { get; }
	}
}
