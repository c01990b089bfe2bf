using System;
using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Devices
{
    [Obsolete("Use IMessageStream<byte[]> in JDUS.FIT.Communication.")]
    public interface IDeviceIOStream : IDeviceInputStream, IDeviceOutputStream, IDisposable
    {
        void Open();
        void Close();

        bool IsOpen { get; }
        bool IsDisposed { get; }

        // Identifier for reacquiring the device (e.g. COM1, IP6 name, etc.)
        object ConnectionPathID { get; }

        event EventHandler Closed;
    }
}
