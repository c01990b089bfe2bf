/*
 * Hosts the devices screen: a toolbar with a drawer toggle, a Wi-Fi indicator and an optional
 * performance bar, plus a tab bar that swaps fragments into the fragment holder and a busy overlay
 * that mirrors the notification service. Tab selection is kept in step in both directions between
 * the tab bar and the tab manager. Subscriptions follow the lifecycle: event-scope handlers are
 * added in OnCreate and removed in OnDestroy, and property-changed handlers are added in OnStart
 * and removed in OnStop. _isRunning is true only between OnResume and OnPause. It decides whether
 * a device-setup request starts an activity and whether a language change recreates the activity
 * now or after the next resume. Changes that arrive off the main thread are posted to the UI
 * thread before any view is touched.
 */
using System;
using System.Linq;
using Android.OS;
using Android.App;
using Android.Content;
using Android.Views;

using Res = Android.Resource;

using Android.Support.V7.App;
using Unity;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Mobile.UI.Microscope;
using EVTARA.FIT.Applications.Setup;
using System.Globalization;
using EVTARA.FIT.FiberChek.Mobile.Utils;
using System.ComponentModel;
using Android.Support.V4.Widget;
using EVTARA.FIT.FiberChek.Mobile.UI;
using EVTARA.FIT.FiberChek.Mobile.UI.OPM;
using EVTARA.FIT.FiberChek.Mobile.Setup.OPM;
using EVTARA.FIT.FiberChek.Mobile.Setup.Pacu;
using EVTARA.FIT.FiberChek.Mobile.Setup.Orca;
using UIApp = EVTARA.FIT.FiberChek.Mobile.UIApp;

namespace EVTARA.FIT.FiberChek.Mobile {
  // The "AndroidManifest" element in the Manifest.xml file specifies the setting "android:windowSoftInputMode"with a value of "adjustNothing".
  // This configuration is done to ensure that after exiting out of the text box, the screen will cover the full app screen.
  // Note: This attribute setting in the Manifest.xml file won't work, so applying it with the help of attribute
  [Activity(WindowSoftInputMode = Android.Views.SoftInput.AdjustNothing)]
  public class DevicesActivity : AppCompatActivity {
    private DrawerLayout _drawerLayout;
    private DrawerMenuFragment _drawerMenuFragment;
    FCMTabBar _tabBar;
    Android.App.Fragment _noDevicesFragment;
    MicroscopeFragment _micFragment;
    OPMFragment _opmFragment;
    Android.App.Fragment _importFragment;
    Android.App.Fragment _selectedFragment;
    BusyOverlay _busyOverlay;
    NotificationServiceImpl _noteSvcImpl;
    WifiAdapterIndicator _wifiIndicator;
    IPerformanceMonitor _perfMon;
    PerfMonBarUI _perfMonBarUI;
    ITabManager _tabManager;
    ITab _micTab, _opmTab, _importTab;
    Unity.IUnityContainer _container;
    IAddHandlerToken _devSetupEvtToken, _langChangeEvtToken;
    /// <summary>
    /// Static, so it is shared by every instance for the life of the process; a recreated activity
    /// does not raise the first-window event again.
    /// </summary>
    static bool _HasFirstWindowShown;
    IRaisableEvent _firstWindowShownEvent;

    /// <summary>
    /// _isRunning is set in OnResume and cleared in OnPause; _pendingLanguageChange records a
    /// language change that arrived while the activity was not running.
    /// </summary>
    bool _isRunning, _pendingLanguageChange;

    protected override void OnCreate(Bundle bundle) {
      base.OnCreate(bundle);

      // Set the Orientation of the Screen
      RequestedOrientation = UIApp.Current.GetEffectiveUIOrientation();

      SetContentView(Resource.Layout.DevicesScreen);

      _container = Mobile.Application.Current.Container;

      var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
      SetSupportActionBar(toolbar);

      // assign the header text for toolbar here.
      SupportActionBar.Title = "FiberChekMOBILE";
     
      toolbar.NavigationClick += toolbar_NavigationClick;

      _drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawerLayout);
      _drawerMenuFragment = FragmentManager.FindFragmentById<DrawerMenuFragment>(Resource.Id.menuDrawerFragment);
      _drawerMenuFragment.ActionPerformed += drawerMenuFragment_ActionPerformed;

      _wifiIndicator = new WifiAdapterIndicator(this);
      // Toolbar layout params with right gravity put the indicator at the far end of the toolbar,
      // with 20 units of margin on each side.
      var barLP = new Android.Support.V7.Widget.Toolbar.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
      barLP.Gravity = (int)GravityFlags.Right;
      barLP.RightMargin = barLP.LeftMargin = 20;
      _wifiIndicator.LayoutParameters = barLP;
      toolbar.AddView(_wifiIndicator);

      // Add the performance monitor view if the datalogger is configured
      _perfMon = _container.TryResolve<IPerformanceMonitor>();
      // The bar is created only when the container can resolve a performance monitor; otherwise
      // _perfMonBarUI stays null, and OnStart and OnStop check for that.
      if (_perfMon != null) {
        _perfMonBarUI = new PerfMonBarUI(this);
        barLP = new Android.Support.V7.Widget.Toolbar.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
        barLP.Gravity = (int)GravityFlags.Right;
        barLP.RightMargin = barLP.LeftMargin = 20;
        _perfMonBarUI.LayoutParameters = barLP;
        toolbar.AddView(_perfMonBarUI);
      }

      _busyOverlay = FindViewById<BusyOverlay>(Resource.Id.busyOverlay);
      // The concrete implementation is needed because IsBusy, TopBusyMessage and PropertyChanged
      // are read from it directly.
      _noteSvcImpl = _container.Resolve<INotificationService>() as NotificationServiceImpl;



      _tabBar = FindViewById<FCMTabBar>(Resource.Id.tabBar);
      _tabBar.PropertyChanged += tabBar_PropertyChanged;

      _tabManager = _container.Resolve<ITabManager>();
      // Each tab model is looked up once by its type and kept, both for enabling its button and
      // for its PropertyChanged events.
      _micTab = _tabManager.AvailableTabs.FirstOrDefault(t => t.Type == TabType.Microscope);
      _opmTab = _tabManager.AvailableTabs.FirstOrDefault(t => t.Type == TabType.OPM);
      _importTab = _tabManager.AvailableTabs.FirstOrDefault(t => t.Type == TabType.Import);

      // temporary - hide import
      _tabBar.ImportTabBtn.Visibility = ViewStates.Gone;

      var evtScope = _container.Resolve<IEventScope>();
      // These handlers stay attached until OnDestroy, so they also fire while the activity is
      // stopped; both handlers check _isRunning to decide what to do.
      _devSetupEvtToken = evtScope.GetEvent<ISetupGroup>(EventIDs.Window.EditingDeviceSetup).AddHandler(OnDeviceSetupOpened, SubscriptionPrecedence.First);
      _langChangeEvtToken = evtScope.GetEvent<CultureInfo>(EventIDs.Application.LanguageChanged).AddHandler(OnLanguageChanged);
      // Registers this class as the source of the first-window-shown event, which OnResume raises.
      _firstWindowShownEvent = evtScope.Register(typeof(DevicesActivity), EventIDs.Application.FirstWindowShown);
    }

    protected override void OnStart() {
      base.OnStart();

      // Set the Orientation of the Screen
      RequestedOrientation = UIApp.Current.GetEffectiveUIOrientation();

      // The overlay is copied from the service before subscribing, because changes made while the
      // activity was stopped were not observed.
      _busyOverlay.StatusText = _noteSvcImpl.TopBusyMessage;
      _busyOverlay.IsVisible = _noteSvcImpl.IsBusy;
      _noteSvcImpl.PropertyChanged += noteSvcImpl_PropertyChanged;

      _tabManager.PropertyChanged += tabManager_PropertyChanged;
      _micTab.PropertyChanged += tab_PropertyChanged;
      _opmTab.PropertyChanged += tab_PropertyChanged;
      _importTab.PropertyChanged += tab_PropertyChanged;

      // The screen is rebuilt from the tab manager's current selection; with no selected tab, None
      // shows the no-devices fragment.
      var selectedTab = TabType.None;
      if (_tabManager.SelectedTab != null)
        selectedTab = _tabManager.SelectedTab.Type;
      SetSelectedTab(selectedTab);
      UpdateTabsEnabled();

      _wifiIndicator.SetViewModel(_container.Resolve<EVTARA.FIT.FiberChek.Application.PACU.PacuIndicatorVM>());
      if (_perfMonBarUI != null)
        _perfMonBarUI.Model = _perfMon;
    }
    protected override void OnResume() {
      base.OnResume();

      // Runs once per process, because the flag is static; the runtime property is set before the
      // event is raised.
      if (!_HasFirstWindowShown) {
        _HasFirstWindowShown = true;
        _container.Resolve<IRuntimePropertyScope>().SetProperty(true, "IsFirstWindowShown");
        _firstWindowShownEvent.RaiseEvent(new CATEventArgs(this));
      }
      _isRunning = true;

      // Handles a language change that was deferred by OnLanguageChanged. The new instance starts
      // with the flag false.
      if (_pendingLanguageChange)
        Recreate();
    }
    protected override void OnPause() {
      base.OnPause();
      _isRunning = false;
    }
    protected override void OnStop() {
      base.OnStop();
      // Undoes every subscription made in OnStart, so a stopped activity no longer updates its
      // views from the services.
      _noteSvcImpl.PropertyChanged -= noteSvcImpl_PropertyChanged;

      _tabManager.PropertyChanged -= tabManager_PropertyChanged;
      _micTab.PropertyChanged -= tab_PropertyChanged;
      _opmTab.PropertyChanged -= tab_PropertyChanged;
      _importTab.PropertyChanged -= tab_PropertyChanged;



      _wifiIndicator.SetViewModel(null);
      if (_perfMonBarUI != null)
        _perfMonBarUI.Model = null;
    }
    protected override void OnDestroy() {
      base.OnDestroy();
      // The tokens remove the event-scope handlers added in OnCreate, which would otherwise keep
      // this destroyed activity subscribed.
      _devSetupEvtToken.RemoveHandler();
      _langChangeEvtToken.RemoveHandler();
    }



    void drawerMenuFragment_ActionPerformed(object sender, EventArgs e) {
      _drawerLayout.CloseDrawer((int)GravityFlags.Left);
    }
    void toolbar_NavigationClick(object sender, Android.Support.V7.Widget.Toolbar.NavigationClickEventArgs e) {
      _drawerLayout.OpenDrawer((int)GravityFlags.Left);
    }

    void noteSvcImpl_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      if (_noteSvcImpl == null)
        return;
      switch (e.PropertyName) {
      case "IsBusy":
        // PropertyChanged can be raised on any thread. Off the main thread the value is read now
        // and captured, so the posted lambda applies the state as it was at the time of this
        // event.
        if (UIApp.IsMainThread())
          _busyOverlay.IsVisible = _noteSvcImpl.IsBusy;
        else {
          bool busy = _noteSvcImpl.IsBusy;
          UIApp.BeginInvokeOnUIThread(() => { _busyOverlay.IsVisible = busy; });
        }
        break;
      case "TopBusyMessage":
        if (UIApp.IsMainThread())
          _busyOverlay.StatusText = _noteSvcImpl.TopBusyMessage;
        else {
          var text = _noteSvcImpl.TopBusyMessage;
          UIApp.BeginInvokeOnUIThread(() => { _busyOverlay.StatusText = text; });
        }
        break;
      }
    }

    /// <summary>
    /// These lazy properties create each fragment once per activity instance and then reuse it,
    /// which lets SetSelectedFragment detect a repeat selection by reference.
    /// </summary>
    Android.App.Fragment NoDevicesFragment {
      get {
        if (_noDevicesFragment == null)
          _noDevicesFragment = new NoDevicesFragment();
        return _noDevicesFragment;
      }
    }
    MicroscopeFragment MicFragment {
      get {
        if (_micFragment == null)
          _micFragment = new MicroscopeFragment();
        return _micFragment;
      }
    }
    Android.App.Fragment OPMFragment {
      get {
        if (_opmFragment == null)
          _opmFragment = new OPMFragment();
        return _opmFragment;
      }
    }
    Android.App.Fragment ImportFragment {
      get {
        if (_importFragment == null)
          _importFragment = new PlaceholderFragment("[Import View Placeholder]");
        return _importFragment;
      }
    }

    
    /// <summary>
    /// The tab bar index is zero-based, with -1 meaning no selection. Index i maps to TabType value
    /// i + 1, and -1 maps to None. The manager then raises SelectedTab, which comes back through
    /// SetSelectedTab.
    /// </summary>
    void tabBar_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      var tabType = TabType.None;
      if (_tabBar.SelectedTabIndex >= 0)
        tabType = (TabType)(_tabBar.SelectedTabIndex + 1);
      _tabManager.SetSelectedTab(tabType);
    }

    void SetSelectedTab(TabType tabType) {
      switch (tabType) {
      case TabType.Microscope:
        SetSelectedFragment(MicFragment);
        break;
      case TabType.OPM:
        SetSelectedFragment(OPMFragment);
        break;
      case TabType.Import:
        SetSelectedFragment(ImportFragment);
        break;
      default:
        SetSelectedFragment(NoDevicesFragment);
        break;
      }
      // The guard stops a feedback loop. Selecting on the tab bar raises its PropertyChanged,
      // which updates the manager, which calls back here; once the index already matches, no
      // further selection happens.
      if (TabBarSelectedIndex != (int)tabType)
        TabBarSelectedIndex = (int)(tabType);
    }
    /// <summary>
    /// Skipped when the same fragment is already shown, so no fragment transaction runs for a
    /// repeated selection.
    /// </summary>
    void SetSelectedFragment(Android.App.Fragment fragment) {
      if (_selectedFragment != fragment) {
        _selectedFragment = fragment;

        var transaction = FragmentManager.BeginTransaction();
        transaction.Replace(Resource.Id.fragmentHolder, fragment);
        transaction.Commit();

        // The tab bar is hidden only while the no-devices fragment is shown, since there are then
        // no tabs to choose.
        _tabBar.Visibility = _selectedFragment == _noDevicesFragment ? ViewStates.Gone : ViewStates.Visible;
        UpdateTitle();
      }
    }

    /// <summary>
    /// Converts the tab bar's zero-based index into TabType numbering. For example, the getter
    /// returns 0 for index -1 and 3 for index 2, and the setter subtracts one before selecting.
    /// </summary>
    int TabBarSelectedIndex {
      get {
        if (_tabBar.SelectedTabIndex >= 0)
          return _tabBar.SelectedTabIndex + 1;
        return 0;
      }
      set {
        _tabBar.SelectTab(value - 1);
      }
    }
    /// <summary>
    /// Only SelectedTab is handled; the new type is captured before switching to the UI thread when
    /// needed.
    /// </summary>
    void tabManager_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      switch (e.PropertyName) {
      case "SelectedTab":
        var tabType = TabType.None;
        if (_tabManager.SelectedTab != null)
          tabType = _tabManager.SelectedTab.Type;
        if (UIApp.IsMainThread())
          SetSelectedTab(tabType);
        else
          RunOnUiThread(() => { SetSelectedTab(tabType); });
        break;
      }
    }
    /// <summary>
    /// Shared by all three tab models. A change on any of them refreshes every button's enabled
    /// state, or refreshes the title.
    /// </summary>
    void tab_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      if (e.PropertyName == "IsEnabled") {
        if (!UIApp.IsMainThread())
          RunOnUiThread(UpdateTabsEnabled);
        else
          UpdateTabsEnabled();
      } else if (e.PropertyName == "Title") {
        if (!UIApp.IsMainThread())
          RunOnUiThread(UpdateTitle);
        else
          UpdateTitle();
      }
    }
    void UpdateTabsEnabled() {
      _tabBar.MicTabBtn.Enabled = _micTab.IsEnabled;
      _tabBar.OPMTabBtn.Enabled = _opmTab.IsEnabled;
      _tabBar.ImportTabBtn.Enabled = _importTab.IsEnabled;
    }

    /// <summary>
    /// Only the OPM fragment supplies its own title; any other fragment gets the fixed application
    /// title.
    /// </summary>
    void UpdateTitle() {
      if (_selectedFragment is OPMFragment)
        SupportActionBar.Title = ((OPMFragment)OPMFragment).Title;
      else
        // assign the header text for toolbar here.
        SupportActionBar.Title = "FiberChekMOBILE"; 
    }

    /// <summary>
    /// Requests arriving while paused or stopped are dropped, so no setup activity is launched from
    /// the background.
    /// </summary>
    void OnDeviceSetupOpened(CATEventArgs<ISetupGroup> e) {
      if (!_isRunning)
        return;

      if (e.Arg is EVTARA.FIT.FiberChek.Application.OPM.DeviceSetup) {
        // The intent carries only the setup object's hash code under "TempRefKey", and the object
        // itself is registered with UIApp.AddTempRef. Registration happens before the start is
        // posted to the UI thread. The same pattern is repeated for each setup type below.
        var intent = new Intent(this, typeof(OPMDeviceSetupActivity));
        intent.PutExtra("TempRefKey", e.Arg.GetHashCode());
        UIApp.AddTempRef(e.Arg);
        UIApp.BeginInvokeOnUIThread(() => { StartActivity(intent); });
      } else if (e.Arg is EVTARA.FIT.FiberChek.Application.Inspection.MicDeviceSetup) {
        var intent = new Intent(this, typeof(Setup.MicDeviceSetupActivity));
        intent.PutExtra("TempRefKey", e.Arg.GetHashCode());
        UIApp.AddTempRef(e.Arg);
        UIApp.BeginInvokeOnUIThread(() => { StartActivity(intent); });
      } else if (e.Arg is EVTARA.FIT.FiberChek.Application.ORCA.DeviceSetup) {
        var intent = new Intent(this, typeof(OrcaDeviceSetupActivity));
        intent.PutExtra("TempRefKey", e.Arg.GetHashCode());
        UIApp.AddTempRef(e.Arg);
        UIApp.BeginInvokeOnUIThread(() => { StartActivity(intent); });
      } else if (e.Arg is EVTARA.FIT.FiberChek.Application.PACU.DeviceSetup) {
        var intent = new Intent(this, typeof(PacuDeviceSetupActivity));
        intent.PutExtra("TempRefKey", e.Arg.GetHashCode());
        UIApp.AddTempRef(e.Arg);
        UIApp.BeginInvokeOnUIThread(() => { StartActivity(intent); });
      }
    }

    /// <summary>
    /// A running activity recreates at once to apply the new culture; otherwise the change is
    /// deferred to OnResume.
    /// </summary>
    void OnLanguageChanged(CultureInfo c) {
      if (_isRunning)
        Recreate();
      else
        _pendingLanguageChange = true;
    }

    // called when the system determines that your app has not been in the foreground for a decent amount of time,
    // and this can involve a stop-start cycle happening yet you have no record that it has happened
    // (it is safer to adjust memory that is being used when this happens, as opposed to in the stop state)
    public override void OnTrimMemory([Android.Runtime.GeneratedEnum] Android.Content.TrimMemory level) {
      base.OnTrimMemory(level);
      // The UiHidden level is not logged; every other trim level is logged at info.
      if (level != Android.Content.TrimMemory.UiHidden)
        Mobile.Application.Logger.Info(String.Format("OnTrimMemory {0}", level));
    }
    public override void OnLowMemory() {
      base.OnLowMemory();
      Mobile.Application.Logger.Warn("Device low on memory");
    }
  }
}
