/*
 * Extends Set<T> so that callers can subscribe to additions and removals. Add and Remove raise
 * ItemAdded or ItemRemoved after the base call, and Clear raises ItemRemoved once per item that
 * was present. SetChangedEventArgs carries the affected item and a SetChangeType.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    public class ObservableSet<T> : Set<T>
    {
        public event EventHandler<SetChangedEventArgs<T>> ItemAdded;
        public event EventHandler<SetChangedEventArgs<T>> ItemRemoved;
        
        #region ISet<T> Members
        public override bool Add(T item)
        {
            var result = base.Add(item);
            // Raises only when the base reports a real change, so adding a duplicate or removing a
            // missing item stays silent.
            if (result && ItemAdded != null)
            {
                ItemAdded(this, new SetChangedEventArgs<T>(item, SetChangeType.ItemAdded));
            }
            return result;
        }

        public override bool Remove(T item)
        {
            var result = base.Remove(item);
            if (result && ItemRemoved != null)
            {
                ItemRemoved(this, new SetChangedEventArgs<T>(item, SetChangeType.ItemRemoved));
            }
            return result;
        }

        public override void Clear()
        {
            // The keys are snapshotted before base.Clear empties _dict, so each removed item can
            // still be reported afterwards.
            var copy = _dict.Keys.ToList();
            base.Clear();
            if (ItemRemoved != null)
            {
                foreach (var item in copy)
                    ItemRemoved(this, new SetChangedEventArgs<T>(item, SetChangeType.ItemRemoved));
            }

        }
        #endregion

        
    }

    public enum SetChangeType
    {
        ItemAdded,
        ItemRemoved
    }

    public class SetChangedEventArgs<T> : EventArgs
    {
        public SetChangedEventArgs(T item, SetChangeType changeType)
        {
            Item = item;
            SetChangeType = changeType;
        }
        public T Item { get; private set; }
        public SetChangeType SetChangeType { get; private set; }
    }
}
