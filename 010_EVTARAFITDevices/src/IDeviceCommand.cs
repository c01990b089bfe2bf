/*
 * Obsolete device method run with no arguments and no result.
 */
using System;

namespace EVTARA.FIT.Devices
{
    [Obsolete]
    public interface IDeviceCommand : IDeviceMethod
    {
        void Execute();
    }
}
