/*
 * Obsolete contract that pushes incoming device bytes to subscribers through an event.
 */
using System;

namespace EVTARA.FIT.Devices
{
    // Data read from device
    [Obsolete("Use IReceiveMessage<byte[]> in EVTARA.FIT.Communication.")]
    public interface IDeviceInputStream
    {        
        event EventHandler<DataEventArgs> DataRead;
    }
}
