using System.Collections.Generic;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Mobile
{
    public interface ITabManager : INotifyPropertyChanged
    {
        IEnumerable<ITab> AvailableTabs { get; }

        /// <summary>The tab shown, or null when no tab is enabled.</summary>
        ITab SelectedTab { get; }

        void SetSelectedTab(TabType tabType);
    }
}
