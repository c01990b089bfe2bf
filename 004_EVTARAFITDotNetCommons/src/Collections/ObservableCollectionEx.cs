using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons.Collections
{
	/// <summary>
	/// An ObservableCollectionEx provides additional functionality 
	/// of the ObservableCollection class.
	/// Implementation based on the following msdn 
	/// http://social.msdn.microsoft.com/Forums/en/wpf/thread/2c73c6b7-3fed-4cd0-801d-25d71586e64e
	/// </summary>
	public class ObservableCollectionEx<T> : System.Collections.ObjectModel.ObservableCollection<T>
	{
		public ObservableCollectionEx()
		{
		}

		public ObservableCollectionEx(IEnumerable<T> items)
			: base(items)
		{
		}

		public ObservableCollectionEx(List<T> items)
			: base(items)
		{
		}

		/// <summary>
		/// Clears the current collection and replaces it with the specified item.
		/// </summary>
		public void Reset(IEnumerable<T> newItems)
		{
            this.CheckReentrancy();
            this.ClearItems();

            var lst = this.Items;

            if (newItems != null && lst != null)
            {
                foreach (T item in newItems)
                {
                    lst.Add(item);
                }
            }


            this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
            this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
            this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
		}
	}

}
