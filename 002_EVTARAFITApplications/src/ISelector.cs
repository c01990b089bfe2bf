using EVTARA.FIT.Applications.Commanding;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace EVTARA.FIT.Applications
{
    public interface ISelector<T> : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the selected item.
        /// </summary>
        T SelectedItem { get; }

        /// <summary>
        /// Command to set the selected item to the specified item.
        /// </summary>
        ICATCommand<T> SetSelectedItem { get; }

        /// <summary>
        /// Gets an observable collection of all available items.
        /// </summary>
        ReadOnlyObservableCollection<T> AvailableItems { get; }
    }
}
