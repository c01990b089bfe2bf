using Android.Widget;

namespace EVTARA.FIT.FiberChek.Mobile.UI
{
    /// <summary>
    /// A list adapter that attaches itself to the list view it is given and keeps the selected row.
    /// </summary>
    public interface IFCMListViewAdapter
    {
        AbsListView ListView { get; set; }

        int SelectedIndex { get; set; }
    }
}
