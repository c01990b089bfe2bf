/*
 * Obsolete named, read-only device value with typed change notification; it can request the value,
 * wait for it under a timeout, and tell whether a value is known yet.
 */
using System;
using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Devices
{
    [Obsolete("Use IReadOnlyObjectProperty<T> in EVTARA.FIT.Communication.")]
    public interface IReadOnlyDeviceProperty<T> : IInputMessageHandler, INotifyPropertyChanged<T>
    {
        string Name { get; }
        T Value { get; }
        void RequestValue();
        bool GetValue(WaitTimeOut timeOut, out T value);
        bool ValueInitialized { get; }
    }
}
