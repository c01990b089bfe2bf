/*
 * Obsolete input handler exposing a message event with no payload.
 */
using System;

namespace EVTARA.FIT.Devices
{
    [Obsolete]
    public interface IDeviceEvent : IInputMessageHandler
    {
        event Action MessageReceived;
    }
}
