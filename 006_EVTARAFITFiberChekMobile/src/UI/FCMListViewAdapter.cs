/*
 * Adapts an IList to an Android AbsListView and keeps one selected position in step with the
 * view's checked state. Setting ListView detaches from any earlier view, attaches this adapter and
 * its click handler, and applies an existing selection. Taps go through OnListViewItemClick into
 * SelectedIndex, which updates the view and raises PropertyChanged for both SelectedIndex and
 * SelectedItem. Changes in an observable data source lead to NotifyDataSetChanged on the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace EVTARA.FIT.FiberChek.Mobile.UI
{
    /// <summary>
    /// Shows a list of items in the list view it is attached to: each row is made by RowViewFactory (and given its
    /// item) or inflated from the row layout with the item's text (DisplayStringFunc, else ToString). It follows the
    /// data source's changes, and keeps the selected row (SelectedIndex/SelectedItem), which a tap on a row sets.
    /// </summary>
    public class FCMListViewAdapter<T> : BaseAdapter<T>, IFCMListViewAdapter, INotifyPropertyChanged
    {
        readonly int _rowResourceId;
        readonly int _textViewResourceId;
        IList<T> _dataSource;
        AbsListView _listView;
        /// <summary>
        /// -1 means no selection.
        /// </summary>
        int _selectedIndex = -1;

        public FCMListViewAdapter(Context c, int rowResourceId)
            : this(c, rowResourceId, 0, null)
        {
        }

        public FCMListViewAdapter(Context c, int rowResourceId, IList<T> dataSource)
            : this(c, rowResourceId, 0, dataSource)
        {
        }

        public FCMListViewAdapter(Context c, int rowResourceId, int textViewResourceId, IList<T> dataSource)
        {
            Context = c;
            _rowResourceId = rowResourceId;
            _textViewResourceId = textViewResourceId;
            // Assigning through the property subscribes to an observable source from the start.
            DataSource = dataSource;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Context Context { get; private set; }

        public Func<T, string> DisplayStringFunc { get; set; }

        public Func<FCMListViewRow> RowViewFactory { get; set; }

        public IList<T> DataSource
        {
            get { return _dataSource; }
            set
            {
                // Unsubscribes from the old source first, so a replaced list stops refreshing this
                // adapter.
                if (_dataSource is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)_dataSource).CollectionChanged -= dataSource_CollectionChanged;
                _dataSource = value;
                if (_dataSource is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)_dataSource).CollectionChanged += dataSource_CollectionChanged;
                // The selected index is kept as it is when the source changes.
                NotifyDataSetChanged();
            }
        }

        public AbsListView ListView
        {
            get { return _listView; }
            set
            {
                if (_listView != null)
                {
                    _listView.ItemClick -= OnListViewItemClick;
                    // Clearing the old view's adapter stops it from showing these rows.
                    _listView.Adapter = null;
                }
                _listView = value;
                if (_listView != null)
                {
                    _listView.Adapter = this;
                    _listView.ItemClick += OnListViewItemClick;
                    // A selection made before the view was attached is applied now.
                    if (_selectedIndex >= 0)
                        _listView.SetItemChecked(_selectedIndex, true);
                }
            }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (_selectedIndex == value)
                    return;
                _selectedIndex = value;
                if (_listView != null)
                {
                    // Any negative value clears the checks. A value such as -5 is stored as given,
                    // and SelectedItem then returns default.
                    if (value >= 0)
                        _listView.SetItemChecked(value, true);
                    else
                        _listView.ClearChoices();
                }
                // Both properties are raised because SelectedItem is derived from the index.
                OnPropertyChanged("SelectedIndex");
                OnPropertyChanged("SelectedItem");
            }
        }

        public T SelectedItem
        {
            get { return _selectedIndex >= 0 && _selectedIndex < Count ? _dataSource[_selectedIndex] : default(T); }
            // IndexOf returns -1 for an item not in the list, which clears the selection.
            set { SelectedIndex = _dataSource == null ? -1 : _dataSource.IndexOf(value); }
        }

        public override int Count
        {
            get { return _dataSource == null ? 0 : _dataSource.Count; }
        }

        public override T this[int position]
        {
            // This indexer does no range check; GetItem below returns default for a position out
            // of range instead.
            get { return _dataSource[position]; }
        }

        public new T GetItem(int position)
        {
            return position >= 0 && position < Count ? _dataSource[position] : default(T);
        }

        public override long GetItemId(int position)
        {
            // Ids are positions, so an item's id changes when it moves.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = GetItem(position);
            if (RowViewFactory != null)
            {
                // A recycled row is reused only when it is an FCMListViewRow; otherwise the
                // factory makes a new one.
                var row = convertView as FCMListViewRow ?? RowViewFactory();
                row.DataItem = item;
                return row;
            }
            var view = convertView ?? LayoutInflater.From(Context).Inflate(_rowResourceId, parent, false);
            // Looks for the text view by the given id if one is set. Otherwise it uses the row
            // itself when that is a TextView, else the standard text1 id of Android's simple row
            // layouts.
            var textView = _textViewResourceId != 0 ? view.FindViewById<TextView>(_textViewResourceId)
                : view as TextView ?? view.FindViewById<TextView>(Android.Resource.Id.Text1);
            // A row without a text view is returned as it is. A null item shows as empty text
            // unless DisplayStringFunc handles it.
            if (textView != null)
                textView.Text = DisplayStringFunc != null ? DisplayStringFunc(item) : (item == null ? "" : item.ToString());
            return view;
        }

        protected virtual void OnListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            SelectedIndex = e.Position;
        }

        void dataSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // On the UI thread the refresh happens at once; otherwise it is posted, so the list
            // view is only touched on its own thread.
            if (UIApp.IsMainThread())
                NotifyDataSetChanged();
            else
                UIApp.BeginInvokeOnUIThread(NotifyDataSetChanged);
        }

        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
