using System;

namespace EVTARA.FIT.Communication.Discovery
{
	/// <summary>
	/// A <see cref="DiscoveryBase{T,TKey}"/> whose owner adds and removes the items.
	/// </summary>
	public class DiscoveryHelper<T, TKey> : DiscoveryBase<T, TKey>
	{
		public DiscoveryHelper(Func<T, TKey> keySelector)
			: base(keySelector)
		{
		}

		public new bool AddItem(T item)
		{
			return base.AddItem(item);
		}

		public new bool RemoveItem(T item)
		{
			return base.RemoveItem(item);
		}
	}
}
