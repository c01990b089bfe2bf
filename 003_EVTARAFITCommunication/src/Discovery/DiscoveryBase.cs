using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.Communication.Discovery
{
	/// <summary>
	/// Keeps the available items by key and raises <see cref="ItemArrived"/> and <see cref="ItemRemoved"/>
	/// when an item is added under a new key or removed under a known one.
	/// </summary>
	/// <typeparam name="T">The discovered item type.</typeparam>
	/// <typeparam name="TKey">The key that tells items apart.</typeparam>
	public abstract class DiscoveryBase<T, TKey> : IDiscovery<T>
	{
		protected readonly object _lock = new object();

		private readonly Func<T, TKey> _keySelector;
		private readonly IDictionary<TKey, T> _items = new ConcurrentDictionary<TKey, T>();

		protected DiscoveryBase(Func<T, TKey> keySelector)
		{
			if (keySelector == null)
				throw new ArgumentNullException("keySelector");

			_keySelector = keySelector;
		}

		public event EventHandler45<T> ItemArrived;

		public event EventHandler45<T> ItemRemoved;

		/// <summary>
		/// Gets the available items by key; a derived discovery may read them on any thread, while another adds or removes.
		/// </summary>
		protected IDictionary<TKey, T> Items
		{
			get { return _items; }
		}

		public IEnumerable<T> GetAvailableItems()
		{
			PreviewGetAvailableItems();

			lock (_lock)
			{
				return _items.Values.ToArray();
			}
		}

		/// <summary>
		/// Adds an item; an item whose key is already known is ignored.
		/// </summary>
		/// <returns>True if the item was added.</returns>
		protected bool AddItem(T item)
		{
			lock (_lock)
			{
				var key = _keySelector(item);
				if (_items.ContainsKey(key))
					return false;

				_items.Add(key, item);
			}

			OnItemArrived(item);
			return true;
		}

		/// <summary>
		/// Removes an item by its key; an unknown key is ignored.
		/// </summary>
		/// <returns>True if the item was removed.</returns>
		protected bool RemoveItem(T item)
		{
			lock (_lock)
			{
				if (!_items.Remove(_keySelector(item)))
					return false;
			}

			OnItemRemoved(item);
			return true;
		}

		/// <summary>
		/// Called before the available items are returned, to bring them up to date.
		/// </summary>
		protected virtual void PreviewGetAvailableItems()
		{
		}

		protected virtual void OnItemArrived(T item)
		{
			var handler = ItemArrived;
			if (handler != null)
				handler(this, item);
		}

		protected virtual void OnItemRemoved(T item)
		{
			var handler = ItemRemoved;
			if (handler != null)
				handler(this, item);
		}
	}
}
