/*
 * Obsolete contract that sends an interface message and returns a boolean result.
 */
using System;

namespace EVTARA.FIT.Devices
{
    [Obsolete]
    public interface ISendInterfaceMessage
    {
        bool SendInterfaceMessage(InterfaceMessage msg);
    }
}
