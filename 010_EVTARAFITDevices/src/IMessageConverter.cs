/*
 * Converts between InterfaceMessage and DeviceMessage, with one overload for each direction.
 */
using System;

namespace EVTARA.FIT.Devices
{
    [Obsolete]
    public interface IMessageConverter
    {
        DeviceMessage Convert(InterfaceMessage msg);
        InterfaceMessage Convert(DeviceMessage msg);
    }
}
