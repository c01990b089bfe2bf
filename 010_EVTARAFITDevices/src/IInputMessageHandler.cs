/*
 * Handles incoming InterfaceMessage objects for one MessageType and lets callers register and
 * unregister EventWaitHandle objects with it.
 */
using System;
using System.Threading;

namespace EVTARA.FIT.Devices
{
    [Obsolete]
    public interface IInputMessageHandler
    {
        object MessageType { get; }
        void OnInputMessage(InterfaceMessage msg);
        void RegisterWaitHandle(EventWaitHandle h);
        void UnregisterWaitHandle(EventWaitHandle h);
    }
}
