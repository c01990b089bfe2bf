/*
 * Obsolete contract that notifies subscribers of incoming interface messages through an event.
 */
using System;

namespace EVTARA.FIT.Devices
{
    [Obsolete]
    public interface IInterfaceMessageReceived
    {
        event EventHandler<InterfaceMessageEventArgs> InterfaceMessageReceived;
    }
}
