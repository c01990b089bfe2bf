/*
 * Keeps a selection among items: derived types fill AvailableItemsInternal, views read
 * AvailableItems, and the SetSelectedItem command or a derived type sets SelectedItem, whose
 * change is traced, handed to OnSelectedItemChanged and then announced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Applications {
    /// <summary>
    /// Keeps a list of available items and the one selected, set through the SetSelectedItem command.
    /// </summary>
    public abstract class SelectorBase<T> : ISelector<T> {
        private T _selectedItem;
        protected ILogger PropertyLogger;

        protected SelectorBase() : this(new NullLogger(), new NullLogger()) { }

        protected SelectorBase(ILoggerFactory loggerFactory)
            : this(loggerFactory.CreateLogger("Property"), loggerFactory.CreateLogger("Command")) { }

        protected SelectorBase(ILogger propertyLogger, ILogger commandLogger) {
            PropertyLogger = propertyLogger;
            AvailableItemsInternal = new ObservableCollection<T>();
            // The wrapper is a view of the same collection, so items that derived types add to
            // AvailableItemsInternal show up in AvailableItems along with its change
            // notifications.
            AvailableItems = new ReadOnlyObservableCollection<T>(AvailableItemsInternal);
            SetSelectedItem = new CATActionCommand<T>(this, "SetSelectedItem", item => SelectedItem = item, commandLogger);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected ObservableCollection<T> AvailableItemsInternal { get; private set; }

        public ReadOnlyObservableCollection<T> AvailableItems { get; private set; }

        public ICATCommand<T> SetSelectedItem { get; private set; }

        public T SelectedItem {
            get { return _selectedItem; }
            protected set {
                // Setting a value equal to the current one, by the type's default comparer, does
                // nothing: there is no trace, no OnSelectedItemChanged call and no
                // PropertyChanged.
                if (EqualityComparer<T>.Default.Equals(_selectedItem, value)) {
                    return;
                }
                T oldItem = _selectedItem;
                _selectedItem = value;
                PropertyLogger.Trace("{0}.SelectedItem = {1}", GetType().Name, value);
                // The override runs before PropertyChanged is raised, and by then SelectedItem
                // already returns the new item while oldItem holds the one it replaced.
                OnSelectedItemChanged(oldItem, value);
                if (PropertyChanged != null) {
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedItem"));
                }
            }
        }

        protected abstract void OnSelectedItemChanged(T oldItem, T newItem);
    }
}
