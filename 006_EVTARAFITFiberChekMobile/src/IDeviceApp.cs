using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Mobile
{
    /// <summary>
    /// What a device of the list offers to a tab: its microscope or its power meter.
    /// </summary>
    public interface IDeviceApp : INotifyPropertyChanged
    {
        string DisplayName { get; }
        IDevice Parent { get; set; }
        DeviceAppType AppType { get; }
        bool IsSelected { get; set; }
    }
}
