/*
 * Obsolete adapter bound to an input stream through Adapt, exposing device-message notifications.
 */
using System;

namespace EVTARA.FIT.Devices
{
    // Input (read) messages from stream
    [Obsolete("Use StreamAdapter in EVTARA.FIT.Communication.")]
    public interface IInputStreamAdapter : IDeviceMessageReceived
    {
        void Adapt(IDeviceInputStream inStream);
    }
}
