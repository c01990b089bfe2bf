using System.Collections.Generic;
using System.Windows;

namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// A view that lets the user choose a set of items.
    /// </summary>
    public interface IItemsChooserView<T>
    {
        /// <summary>
        /// Calls the view to be shown as a modal dialog
        /// </summary>
        /// <param name="caption">Caption for the dialog</param>
        /// <param name="initiallySelectAll">True if all items should be selected by default, false if nothing should be selected by default</param>
        /// <param name="itemsToSelect">The set of initially selected items</param>
        /// <param name="selectedItems">The set of items that are selected after dialog closes</param>
        bool Show(string caption, bool initiallySelectAll, IEnumerable<T> itemsToSelect, out IEnumerable<T> selectedItems);
    }
}
