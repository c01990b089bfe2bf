/*
 * Adds two ways to write a read-only device property of type T, and only SetValue takes a
 * WaitTimeOut and returns a bool.
 */
using System;
using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Devices
{
    [Obsolete("Use IObjectProperty<T> in EVTARA.FIT.Communication.")]
    public interface IDeviceProperty<T> : IReadOnlyDeviceProperty<T>
    {
        void RequestSetValue(T value);
        bool SetValue(WaitTimeOut timeOut, T value);
    }
}
