/*
 * Obsolete input handler exposing a message event that carries one typed value.
 */
using System;

namespace EVTARA.FIT.Devices
{
    [Obsolete]
    public interface IDeviceEvent<T> : IInputMessageHandler
    {
        event Action<T> MessageReceived;
    }
}
