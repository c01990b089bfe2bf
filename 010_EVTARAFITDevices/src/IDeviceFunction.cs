/*
 * Obsolete argument-free device call yielding a value, either started without waiting or awaited
 * up to a timeout.
 */
using System;
using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Devices
{
    [Obsolete]
    public interface IDeviceFunction<T> : IDeviceMethod, IInputMessageHandler
    {
        void Execute();
        bool ExecuteAndWait(WaitTimeOut timeOut, out T returnValue);
        T LastReturnedValue { get; }
    }
}
