using EVTARA.FIT.Devices;

namespace EVTARA.FIT.Communication.ObjectProxies
{
    /// <summary>
    /// Interface for objects that will handle messages received from the remote object.
    /// </summary>
    public interface IReceivedMessageHandler
    {
        /// <summary>
        /// Gets the message header for this handler.
        /// </summary>
        string MessageHeader { get; }

        /// <summary>
        /// Callback for when a message is received.
        /// </summary>
        void OnMessageReceived(InterfaceMessage msg);
    }
}
