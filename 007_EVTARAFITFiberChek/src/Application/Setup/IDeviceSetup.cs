/*
 * Adds a device name to a setup group that raises property changes and can be loaded.
 */
using System.ComponentModel;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Setup;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    /// <summary>
    /// Interface for device-specific setup.
    /// </summary>
    public interface IDeviceSetup
        : ISetupGroup,
          INotifyPropertyChanged,
		  ILoadable
    {
        string DeviceName { get; }
    }
}
