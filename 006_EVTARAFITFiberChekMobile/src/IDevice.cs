using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Mobile
{
    /// <summary>
    /// A device of the drawer's device list (a microscope, a power meter, a handset or the Wi-Fi adapter) with its apps.
    /// </summary>
    public interface IDevice : INotifyPropertyChanged
    {
        string DisplayName { get; }
        bool IsSelectable { get; }
        bool SupportsDeviceSettings { get; }
        ReadOnlyObservableCollection<IDeviceApp> DeviceApps { get; }
        bool IsSelected { get; set; }
    }
}
