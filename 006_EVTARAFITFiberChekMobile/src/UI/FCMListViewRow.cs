using Android.Content;
using Android.Widget;

namespace EVTARA.FIT.FiberChek.Mobile.UI
{
    /// <summary>
    /// A row of an FCMListViewAdapter's list that shows one data item: the derived row fills its views in OnDataItemChanged.
    /// </summary>
    public abstract class FCMListViewRow : FrameLayout
    {
        object _dataItem;

        protected FCMListViewRow(Context c)
            : base(c)
        {
        }

        public object DataItem
        {
            get { return _dataItem; }
            set
            {
                var old = _dataItem;
                _dataItem = value;
                OnDataItemChanged(old, value);
            }
        }

        protected abstract void OnDataItemChanged(object oldItem, object newItem);
    }
}
