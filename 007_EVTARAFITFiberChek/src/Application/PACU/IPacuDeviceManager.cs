using EVTARA.FIT.Applications.Commanding;

namespace EVTARA.FIT.FiberChek.Application.PACU
{
    #region Using Directives

    using System.Collections.ObjectModel;

    #endregion Using Directives

    /// <summary>
    /// Interface for an object that manages access to PACU devices.
    /// </summary>
    public interface IPacuDeviceManager
    {
        ReadOnlyObservableCollection<IPacuDevice> AvailableDevices { get; }

        ICATCommand<IPacuDevice> SetupDevice { get; }
    }
}
