using System;
using System.Collections.Generic;

namespace EVTARA.FIT.Communication.Discovery
{
	public interface IDiscovery<T>
	{
		/// <summary>
		/// Gets the currently available items.
		/// </summary>
		/// <returns>An enumeration of available items.</returns>
		IEnumerable<T> GetAvailableItems();

		/// <summary>
		/// Occurs when an item is detected as newly available, or changed from not available to available.
		/// </summary>
		event EventHandler45<T> ItemArrived;

		/// <summary>
		/// Occurs when an item is detected as being removed or changed from available to not available.
		/// </summary>
		event EventHandler45<T> ItemRemoved;
	}
}
