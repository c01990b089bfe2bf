/*
 * Obsolete connection-level device contract. It joins interface-message sending and receiving,
 * disposal and discoverability, and adds explicit connect and disconnect control, a connection
 * state and a matching disconnect notification.
 */
using System;

namespace EVTARA.FIT.Devices
{
    [Obsolete]
    public interface IDeviceInterface : ISendInterfaceMessage, IInterfaceMessageReceived, IDisposable,
                                        IDiscoverable
    {
        void Connect();
        void Disconnect();

        bool IsConnected { get; }
        bool IsDisposed { get; }

        // Identifier for reacquiring the device (e.g. COM1, IP6 name, etc.)
        object ConnectionPathID { get; }
        string ModelInfo { get; }
        object Discoverer { get; }

        event EventHandler Disconnected;
    }
}
