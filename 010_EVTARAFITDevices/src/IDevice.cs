/*
 * Defines the two discovery event kinds and the basic identity contract a device exposes,
 * including a settable owner.
 */
using System;

namespace EVTARA.FIT.Devices
{
    [Serializable]
    public enum DiscoveryEventType
    {
        ItemArrived,
        ItemRemoved
    }

    public interface IDevice
    {
        HardwareID HardwareID { get; }
        IDeviceOwner Owner { get; set; }
        object UniqueID { get; }
    }
}
