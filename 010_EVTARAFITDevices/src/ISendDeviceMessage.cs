/*
 * Obsolete contract for sending one device message, with no result returned to the caller.
 */
using System;

using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Devices
{
    [Obsolete("Use ISendMessage<IMessage<object,byte[]>> in EVTARA.FIT.Communication.")]
    public interface ISendDeviceMessage
    {
        void SendDeviceMessage(DeviceMessage msg);
    }
}
