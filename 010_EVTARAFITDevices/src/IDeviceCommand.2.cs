/*
 * Obsolete device method run with one typed argument and no result.
 */
using System;
using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Devices
{
    [Obsolete]
    public interface IDeviceCommand<T> : IDeviceMethod
    {
        void Execute(T param);
    }
}
