using EVTARA.FIT.Applications.Events;

namespace EVTARA.FIT.FiberChek.Application
{
    public enum TabView
    {
        None,
        Inspection,
        OPM,
        Import
    }

    /// <summary>
    /// View model for tab control.
    /// </summary>
    public interface ITabsViewModel
        : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Gets/sets the currently selected tab.
        /// </summary>
        TabView SelectedTab { get; set; }
        /// <summary>
        /// Is raised when the <see cref="SelectedTab"/> property changes.
        /// </summary>
        IEvent<TabView> SelectedTabChanged { get; }
    }
}
