/*
 * Keeps three fixed tabs whose enabled state follows the microscope and power-meter collections,
 * and chooses the selected tab. Every collection change runs Update. Update recomputes enablement
 * and, when the selection is missing or disabled, falls back to the first enabled tab. Select is
 * the one place the selection changes. It raises both PropertyChanged and the scoped
 * SelectedTabChanged event, so ITabManager and ITabsViewModel clients see the same state.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.OPM;

namespace EVTARA.FIT.FiberChek.Mobile
{
    /// <summary>
    /// The main screen's tabs: the microscope tab is enabled while a microscope is connected, the OPM tab while a power
    /// meter is, the import tab while a power meter that holds stored readings is. The selected tab stays while it is
    /// enabled; otherwise the first enabled one is selected (none when no device is connected). The OPM tab tells its
    /// Title changed when another power meter is selected (the main screen's title is the selected meter's name).
    /// </summary>
    public class TabManager : ITabManager, ITabsViewModel
    {
        private readonly IMicroscopeSelector _micSelector;
        private readonly IOPMDeviceManager _opmManager;
        /// <summary>
        /// The order matters: Update and the SelectedOPM handler address the tabs by position (0
        /// microscope, 1 OPM, 2 import).
        /// </summary>
        private readonly Tab[] _tabs;
        private readonly IRaisableEvent<TabView> _selectedTabChanged;
        private Tab _selectedTab;

        public TabManager(IMicroscopeSelector micSelector, IOPMDeviceManager opmManager, IEventScope eventScope)
        {
            _micSelector = micSelector;
            _opmManager = opmManager;
            _tabs = new[] { new Tab(TabType.Microscope, "Microscope"), new Tab(TabType.OPM, "OPM"), new Tab(TabType.Import, "Import") };
            // Registered before the first Update call below, because Update may call Select, which
            // raises this event.
            _selectedTabChanged = eventScope.Register<TabView>(typeof(TabManager), EventIDs.Window.SelectedTabChanged);
            ((INotifyCollectionChanged)_micSelector.AvailableMicroscopes).CollectionChanged += (s, e) => Update();
            ((INotifyCollectionChanged)_opmManager.AvailableOPMs).CollectionChanged += (s, e) => Update();
            // The OPM tab's Title value stays the same. The notification only prompts listeners to
            // re-read what they show for it.
            _opmManager.PropertyChanged += (s, e) => { if (e.PropertyName == "SelectedOPM") _tabs[1].NotifyTitleChanged(); };
            // Computes the initial enablement and selection, since no collection event has fired
            // yet.
            Update();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IEnumerable<ITab> AvailableTabs
        {
            get { return _tabs; }
        }

        public ITab SelectedTab
        {
            get { return _selectedTab; }
        }

        public void SetSelectedTab(TabType tabType)
        {
            var tab = _tabs.FirstOrDefault(t => t.Type == tabType);
            // A type with no tab, such as None, gives null and clears the selection. A disabled
            // tab is ignored.
            if (tab == null || tab.IsEnabled)
                Select(tab);
        }

        TabView ITabsViewModel.SelectedTab
        {
            // The casts in both directions rely on TabView and TabType sharing numeric values. No
            // selection maps to TabView.None.
            get { return _selectedTab == null ? TabView.None : (TabView)_selectedTab.Type; }
            set { SetSelectedTab((TabType)value); }
        }

        IEvent<TabView> ITabsViewModel.SelectedTabChanged
        {
            get { return _selectedTabChanged; }
        }

        private void Update()
        {
            _tabs[0].IsEnabled = _micSelector.AvailableMicroscopes.Count > 0;
            _tabs[1].IsEnabled = _opmManager.AvailableOPMs.Count > 0;
            // Import needs at least one meter that supports import; with no meters, Any returns
            // false.
            _tabs[2].IsEnabled = _opmManager.AvailableOPMs.Any(o => o.SupportsImport());
            // A still-enabled selection stays. Otherwise the first enabled tab is chosen, or null
            // when every tab is disabled.
            if (_selectedTab == null || !_selectedTab.IsEnabled)
                Select(_tabs.FirstOrDefault(t => t.IsEnabled));
        }

        private void Select(Tab tab)
        {
            // Selecting the current tab again raises nothing.
            if (_selectedTab == tab)
                return;
            _selectedTab = tab;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("SelectedTab"));
            // The event carries the new selection as a TabView, or None when the selection is
            // cleared.
            _selectedTabChanged.RaiseEvent(new CATEventArgs<TabView>(this, ((ITabsViewModel)this).SelectedTab));
        }

        private class Tab : ITab
        {
            private bool _isEnabled;

            public Tab(TabType type, string title)
            {
                Type = type;
                Title = title.Localize();
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public TabType Type { get; private set; }

            public string Title { get; private set; }

            public void NotifyTitleChanged()
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Title"));
            }

            public bool IsEnabled
            {
                get { return _isEnabled; }
                set
                {
                    // Only real changes notify, so repeated Update calls stay quiet for tabs that
                    // did not change.
                    if (_isEnabled != value)
                    {
                        _isEnabled = value;
                        if (PropertyChanged != null)
                            PropertyChanged(this, new PropertyChangedEventArgs("IsEnabled"));
                    }
                }
            }
        }
    }
}
