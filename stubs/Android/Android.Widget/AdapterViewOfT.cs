// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using Android.Content;
using Android.Database;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>Keeps one child view per row of its adapter, rebuilt when the adapter's data changes.</summary>
    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        private readonly RowsObserver _observer;
        private T _adapter;

        protected AdapterView(Context context) : base(context)
        {
            _observer = new RowsObserver(this);
        }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _observer = new RowsObserver(this);
        }

        public virtual T Adapter
        {
            get { return _adapter; }
            set
            {
                if (_adapter != null)
                    _adapter.UnregisterDataSetObserver(_observer);
                _adapter = value;
                if (_adapter != null)
                    _adapter.RegisterDataSetObserver(_observer);
                _observer.OnChanged();
            }
        }

        public int Count { get { return _adapter == null ? 0 : _adapter.Count; } }

        private sealed class RowsObserver : DataSetObserver
        {
            private readonly AdapterView<T> _view;

            public RowsObserver(AdapterView<T> view)
            {
                _view = view;
            }

            public override void OnChanged()
            {
                var adapter = _view._adapter;
                int count = adapter == null ? 0 : adapter.Count;
                // Each row of the adapter gets a child view here, on screen or not; Android's list
                // views make views only for the rows they show.
                for (int i = 0; i < count; i++)
                {
                    var old = _view.GetChildAt(i);
                    var row = adapter.GetView(i, old, _view);
                    if (row != old)
                    {
                        if (old != null)
                            _view.RemoveViewAt(i);
                        _view.AddView(row, i);
                    }
                }
                while (_view.ChildCount > count)
                    _view.RemoveViewAt(count);
            }
        }
    }
}
