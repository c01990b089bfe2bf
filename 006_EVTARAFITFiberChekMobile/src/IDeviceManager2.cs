using System.Collections.ObjectModel;

namespace EVTARA.FIT.FiberChek.Mobile
{
    /// <summary>
    /// The drawer's device list: the devices present, the selected one, and the settings of each.
    /// </summary>
    public interface IDeviceManager2
    {
        ObservableCollection<IDevice> AvailableDevices { get; }
        IDevice SelectedDevice { get; }
        void SetSelectedDevice(IDevice device);
        void OpenDeviceSettings(IDevice device);
    }
}
