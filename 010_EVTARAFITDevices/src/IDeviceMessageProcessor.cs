/*
 * Obsolete stage that takes device messages in and signals the resulting interface messages
 * through an event.
 */
using System;

using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Devices
{
    [Obsolete]
    public interface IDeviceMessageProcessor
    {
        void ProcessMessage(DeviceMessage deviceMsg);
        event EventHandler<InterfaceMessageEventArgs> InterfaceMessageReady;
    }
}
