/*
 * Builds an AlertDialog that shows the names as a single-choice list with the given index checked,
 * or the noItemsError message when the array is empty. Choosing a row or pressing Cancel dismisses
 * the dialog, then calls the action once with the row's position or with -1.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Mobile.UI
{
    /// <summary>
    /// Lets the user pick one of the names (the selected one checked); the index picked, or -1 when cancelled, goes to
    /// the action. Without names it says noItemsError.
    /// </summary>
    public class ItemSelectorDialog : FCMDialog
    {
        private readonly string[] _names;
        private readonly int _selItemIndex;
        private readonly string _title;
        private readonly int _iconResId;
        private readonly string _noItemsError;
        private readonly Action<int> _itemSelectedAction;

        public ItemSelectorDialog(string[] names, int selItemIndex, string title, int iconResId, string noItemsError, Action<int> itemSelectedAction)
        {
            _names = names;
            _selItemIndex = selItemIndex;
            _title = title;
            _iconResId = iconResId;
            _noItemsError = noItemsError;
            _itemSelectedAction = itemSelectedAction;
        }

        protected override Dialog CreateDialog(Bundle savedInstanceState)
        {
            var bldr = new AlertDialog.Builder(Activity);
            bldr.SetTitle(_title);
            // An icon id of 0 means no icon is set.
            if (_iconResId != 0)
                bldr.SetIcon(_iconResId);
            bldr.SetNegativeButton("Cancel".Localize(), (o, e) => { Dismiss(); _itemSelectedAction(-1); });
            // names must not be null, since its Length is read here. An empty array gives a
            // message instead of a list, which leaves Cancel, reporting -1, as the only button.
            if (_names.Length == 0)
                bldr.SetMessage(_noItemsError);
            else
                bldr.SetSingleChoiceItems(_names, _selItemIndex, OnItemClick);
            return bldr.Create();
        }

        private void OnItemClick(object sender, DialogClickEventArgs e)
        {
            Dismiss();
            // e.Which is the tapped row's position in _names, the same index space as
            // selItemIndex.
            _itemSelectedAction(e.Which);
        }
    }
}
