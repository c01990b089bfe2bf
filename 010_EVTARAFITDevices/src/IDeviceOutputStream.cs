/*
 * Obsolete sink that writes a slice of a byte array to a device, with explicit flushing.
 */
using System;

namespace EVTARA.FIT.Devices
{
    [Obsolete("Use ISendMessage<byte[]> in EVTARA.FIT.Communication.")]
    public interface IDeviceOutputStream
    {
        void Write(byte[] bytes, int startIndex, int length);
        void FlushBuffers();
    }
}
