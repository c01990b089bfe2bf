/*
 * Finds device interfaces of type T, listing those available now and raising events as devices
 * arrive or are removed.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.Devices
{
    [Obsolete]
    public interface IDeviceInterfaceDiscovery<T> : IDiscoveryBase<T>, IDisposable where T : IDeviceInterface
    {
        IEnumerable<T> GetAvailableDevices();

        event EventHandler<DeviceDiscoveryEventArgs<T>> DeviceArrived;
        event EventHandler<DeviceDiscoveryEventArgs<T>> DeviceRemoved;
    }
}
