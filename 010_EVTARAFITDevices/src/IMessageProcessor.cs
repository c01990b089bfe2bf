using System;

namespace EVTARA.FIT.Devices
{
    /// <summary>
    /// Converts messages both ways: interface messages to device messages and device messages to interface messages.
    /// </summary>
    [Obsolete]
    public interface IMessageProcessor : IInterfaceMessageProcessor, IDeviceMessageProcessor
    {
    }
}
