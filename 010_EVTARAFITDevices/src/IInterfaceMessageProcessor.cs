/*
 * Takes an InterfaceMessage to process, and separately raises DeviceMessageReady carrying
 * DeviceMessageEventArgs.
 */
using System;

using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Devices
{
    [Obsolete]
    public interface IInterfaceMessageProcessor
    {
        void ProcessMessage(InterfaceMessage interfaceMsg);
        event EventHandler<DeviceMessageEventArgs> DeviceMessageReady;
    }
}
