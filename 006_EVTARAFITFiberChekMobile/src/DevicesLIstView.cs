/*
 * Shows a device manager's available devices in a list, with a "none" row whose visibility follows
 * whether the collection is empty. The adapter turns a row click on a selectable device into a
 * device selection. A row's settings button on a device that supports settings opens those
 * settings. Both actions are passed up as ActionPerformed. Each row tracks its device's IsSelected
 * through the Activated state and refuses presses for non-selectable devices.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.OS;
using EVTARA.FIT.FiberChek.Mobile.UI;
using Android.Support.V7.Widget;
using EVTARA.FIT.DotNetCommons;
using System.Xml.Serialization;
using Android.Graphics;
using EVTARA.FIT.DotNetCommons.Threading;
using UIApp = EVTARA.FIT.FiberChek.Mobile.UIApp;

namespace EVTARA.FIT.FiberChek.Mobile {
  public class DevicesListView : FrameLayout {
    View _noDeviceRow;
    DevicesListViewAdapter _adapter;
    ListView _listView;
    IDeviceManager2 _deviceMgr;
    /// <summary>
    /// Starts true, so if the first count is also zero the setter changes nothing and the row keeps
    /// the visibility it had in the layout.
    /// </summary>
    bool _noDevices = true;
    IThreadMarshaller _threadMarshaller;

    public event EventHandler ActionPerformed;





    public DevicesListView(Context context) : base(context) {
      Initialize();
    }
    public DevicesListView(Context context, IAttributeSet attrs) : base(context, attrs) {
      Initialize();
    }
    public DevicesListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) {
      Initialize();
    }

    void Initialize() {
      Inflate(Context, Resource.Layout.DevicesListView, this);
      _noDeviceRow = FindViewById(Resource.Id.noDeviceRow);
      _noDeviceRow.FindViewById<TextView>(Resource.Id.textView).Text = "FieldSeparator.None".Localize();


      _listView = FindViewById<ListView>(Resource.Id.listView);
      _listView.DividerHeight = 0;

      // Captured once here; the NoDevices setter uses it to move visibility changes onto the UI
      // thread.
      _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();
    }

    public IDeviceManager2 DeviceManager {
      get { return _deviceMgr; }
      // The old manager's collection handler and the old adapter's list and data source are
      // detached before the new value is attached. A null value leaves the list with no adapter.
      set {
        if (_deviceMgr != null)
          _deviceMgr.AvailableDevices.CollectionChanged -= devices_CollectionChanged;
        if (_adapter != null) {
          _adapter.ListView = null;
          _adapter.DataSource = null;
        }

        _deviceMgr = value;
        if (_deviceMgr != null) {
          _adapter = new DevicesListViewAdapter(Context, _deviceMgr);
          _adapter.ListView = _listView;
          _adapter.ActionPerformed += adapter_ActionPerformed;

          // The flag is computed before subscribing, so it reflects the collection as it is when
          // the manager is attached.
          NoDevices = _deviceMgr.AvailableDevices.Count == 0;
          _deviceMgr.AvailableDevices.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(devices_CollectionChanged);
        }
      }
    }

    void adapter_ActionPerformed(object sender, EventArgs e) {
      if (ActionPerformed != null)
        ActionPerformed(this, new EventArgs());
    }

    void devices_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
      NoDevices = _deviceMgr.AvailableDevices.Count == 0;
    }

    bool NoDevices {
      get { return _noDevices; }
      set {
        if (_noDevices != value) {
          _noDevices = value;
          // CollectionChanged may arrive off the UI thread, so the visibility is set through the
          // marshaller with the new value captured.
          if (_threadMarshaller.IsInvokeRequired()) {
            var noDevices = value;
            _threadMarshaller.Invoke((Action)(() => {
              _noDeviceRow.Visibility = noDevices ? ViewStates.Visible : ViewStates.Gone;
            }));
          }
          else {
            _noDeviceRow.Visibility = _noDevices ? ViewStates.Visible : ViewStates.Gone;
          }
        }
      }
    }

    protected override void Dispose (bool disposing) {
      // The adapter is created by this view, so this view disposes it.
      if (_adapter != null)
        _adapter.Dispose();
      base.Dispose(disposing);
    }
  }

  public class DevicesListViewAdapter : FCMListViewAdapter<IDevice> {
    IDeviceManager2 _deviceMgr;

    /// <summary>
    /// The adapter is bound to the live AvailableDevices collection, and its initial selection is
    /// taken from the manager's selected device.
    /// </summary>
    public DevicesListViewAdapter(Context c, IDeviceManager2 deviceMgr) : base(c, Resource.Layout.DevicesListViewRow, deviceMgr.AvailableDevices) {
      _deviceMgr = deviceMgr;
      SelectedItem = _deviceMgr.SelectedDevice;
      RowViewFactory = NewRow;
    }
    public event EventHandler ActionPerformed;
    DevicesListViewRow NewRow() {
      var row = new DevicesListViewRow(Context);
      row.SettingsButtonClicked += row_SettingsButtonClicked;
      return row;
    }

    protected override void OnListViewItemClick(object sender, AdapterView.ItemClickEventArgs e) {
      base.OnListViewItemClick(sender, e);


      // Only selectable devices can be selected. A click on any other device has no effect beyond
      // the base handling, and does not raise ActionPerformed.
      var dev = GetItem(e.Position);
      if (dev != null && dev.IsSelectable) {
        _deviceMgr.SetSelectedDevice(dev);

        if (ActionPerformed != null)
          ActionPerformed(this, new EventArgs());
      }
      
    }

    void row_SettingsButtonClicked(object sender, EventArgs e) {
      var row = sender as DevicesListViewRow;
      if (row != null) {
        var device = row.DataItem as IDevice;
        // The settings request is forwarded only for devices that support settings.
        if (device != null && device.SupportsDeviceSettings) {
          _deviceMgr.OpenDeviceSettings(device);
          if (ActionPerformed != null)
            ActionPerformed(this, new EventArgs());
        }
      }
    }
  }

  public class DevicesListViewRow : FCMListViewRow {
    IDevice _device;
    TextView _textView;
    View _settingsBtnContainer;
    Android.Widget.Button _settingsBtn;

    public DevicesListViewRow(Context c) : base(c) {
      var view = LayoutInflater.From(c).Inflate(Resource.Layout.DevicesListViewRow, null);
      _textView = view.FindViewById<TextView>(Resource.Id.textView);
      _settingsBtnContainer = view.FindViewById(Resource.Id.settingsBtnContainer);
      _settingsBtn = view.FindViewById<Android.Widget.Button>(Resource.Id.settingsBtn);
      // Invisible rather than Gone, so the button's space is kept and row layouts line up whether
      // or not the device has settings.
      _settingsBtnContainer.Visibility = ViewStates.Invisible;
      _settingsBtn.Click += settingsBtn_Click;
      AddView(view);
    }

    void settingsBtn_Click(object sender, EventArgs e) {
      if (SettingsButtonClicked != null)
        SettingsButtonClicked(this, new EventArgs());
    }

    public event EventHandler SettingsButtonClicked;

    /// <summary>
    /// Rows can be rebound to another item, so the old device's handler is removed first; otherwise
    /// a stale device would still change this row's Activated state.
    /// </summary>
    protected override void OnDataItemChanged(object oldItem, object newItem) {
      if (_device != null)
        _device.PropertyChanged -= device_PropertyChanged;
      _device = newItem as IDevice;
      if (_device != null) {
        Activated = _device.IsSelected;
        _device.PropertyChanged += device_PropertyChanged;

        _textView.Text = _device.DisplayName;

        _settingsBtnContainer.Visibility = _device.SupportsDeviceSettings ? ViewStates.Visible : ViewStates.Invisible;
      } else {
        // A null item clears the row's text and activation.
        Activated = false;
        _textView.Text = "";
      }
    }

    void device_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
      if (e.PropertyName == "IsSelected") {
        // IsSelected can change on any thread; off the main thread the update is posted to the UI
        // thread.
        if (UIApp.IsMainThread())
          Activated = _device.IsSelected;
        else
          UIApp.BeginInvokeOnUIThread(() => { Activated = _device.IsSelected; });
      }
    }

    public override bool Pressed {
      get { return base.Pressed; }
      set {
        // Presses are also refused when no device is bound. Releasing a press, with value false,
        // always reaches the base class.
        if (value) {   // true means "is being pressed", so we're handling the press logic here
          // press not allowed if we have a device and it's not selectable (or disabled in our properties file)
          if (_device == null || _device is IDevice && !_device.IsSelectable)
            return;
        }
        base.Pressed = value;
      }
    }
  }
}
