/*
 * Obsolete contract that notifies subscribers of incoming device messages through an event.
 */
using System;
using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Devices
{
    [Obsolete("Use IMessageReceived<IMessage<object,byte[]>> in EVTARA.FIT.Communication.")]
    public interface IDeviceMessageReceived
    {
        event EventHandler<DeviceMessageEventArgs> DeviceMessageReceived;
    }
}
