/*
 * Describes a device operation by its message type, whether it is executing, its return type and
 * its parameter types.
 */
using System;

namespace EVTARA.FIT.Devices
{
    [Obsolete]
    public interface IDeviceMethod
    {
        object MessageType { get; }

        bool IsExecuting { get; }
        
        Type ReturnType { get; }
        Type[] ParameterTypes { get; }
    }
}
