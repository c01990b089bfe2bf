using System;

namespace EVTARA.FIT.Devices
{
    // Messages to write via stream
    [Obsolete("Use StreamAdapter in EVTARA.FIT.Communication.")]
    public interface IOutputStreamAdapter : ISendDeviceMessage
    {
        void Adapt(IDeviceOutputStream outStream);
    }
}
