/*
 * Tracks the available ORCA devices and which one is selected, and offers setup, reset and
 * firmware update for a given device. UpdateFirmware reports progress through a double callback
 * and returns a FirmwareResult.
 */
using System;
using System.Collections.ObjectModel;

using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    /// <summary>
    /// Interface for an object that manages access to ORCA devices.
    /// </summary>
    public interface IOrcaDeviceManager
    {
        IOrcaDevice SelectedDevice { get; }

        ICATCommand<IOrcaDevice> SetSelectedDevice { get; }

        ReadOnlyObservableCollection<IOrcaDevice> AvailableDevices { get; }

        ICATCommand<IOrcaDevice> SetupDevice { get; }

        FirmwareResult UpdateFirmware(IOrcaDevice device, Action<double> fractionCompleteCallback);

        void ResetDevice(IOrcaDevice device);
    }
}
