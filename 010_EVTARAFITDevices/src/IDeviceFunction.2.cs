/*
 * Obsolete device call taking one argument and yielding a value, either started without waiting or
 * awaited under a timeout; the last result stays readable.
 */
using System;
using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Devices
{
    [Obsolete]
    public interface IDeviceFunction<TReturn, TParam> : IDeviceMethod, IInputMessageHandler
    {
        void Execute(TParam param);
        bool ExecuteAndWait(WaitTimeOut timeOut, out TReturn returnValue, TParam param);
        TReturn LastReturnedValue { get; }
    }
}
