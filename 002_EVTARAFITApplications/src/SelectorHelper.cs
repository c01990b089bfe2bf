using System;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Applications {
    /// <summary>
    /// Concrete implementation of SelectorBase&lt;T&gt;.
    /// </summary>
    /// <typeparam name="T">
    /// Type of items comprising the selector.
    /// </typeparam>
    public class SelectorHelper<T> : SelectorBase<T> {
        /// <summary>
        /// Fired after the SelectedItem property has changed to a new value.
        /// </summary>
        public event Action<T, T> SelectedItemChanged;


        public SelectorHelper() : base() { }

        /// <exception cref="System.ArgumentNullException">
        /// <para>Thrown if: <paramref name="loggerFactory"/> is null;</para>
        /// </exception>
        public SelectorHelper(ILoggerFactory loggerFactory) : base(loggerFactory) { }

        /// <exception cref="System.ArgumentNullException">
        /// <para>Thrown if: <paramref name="propertyLogger"/> is null;</para>
        /// <para>or if: <paramref name="commandLogger"/> is null.</para>
        /// </exception>
        public SelectorHelper(ILogger propertyLogger, ILogger commandLogger) : base(propertyLogger, commandLogger) { }



        /// <summary>
        /// Called by the base class when the SelectedItem property changes value.
        /// </summary>
        /// <param name="oldItem">The item that was formerly selected, if any; or default(T) if none.</param>
        /// <param name="newItem">The new items that is selected, if any; or default(T) if none</param>
        protected override void OnSelectedItemChanged(T oldItem, T newItem) {
            // raise the event
            if (SelectedItemChanged != null) {
                SelectedItemChanged(oldItem, newItem);
            }
        }


        /// <summary>
        /// Adds the specified item to the AvailableItems collection.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void AddItem(T item) {
            AvailableItemsInternal.Add(item);
        }

        /// <summary>
        /// Inserts the specified item into the AvailableItems collection.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="item">The item to insert.</param>
        public void InsertItem(int index, T item) {
            AvailableItemsInternal.Insert(index, item);
        }

        /// <summary>
        /// Removes the specified item from the AvailableItems collection.
        /// </summary>
        /// <param name="item">The item to be removed.</param>
        public void RemoveItem(T item) {
            AvailableItemsInternal.Remove(item);
        }

        /// <summary>
        /// Removes the item at the specified index from the AvailableItems collection.
        /// </summary>
        /// <param name="index">The zero-based index of the item to be removed.</param>
        public void RemoveItemAt(int index) {
            AvailableItemsInternal.RemoveAt(index);
        }
    }
}
