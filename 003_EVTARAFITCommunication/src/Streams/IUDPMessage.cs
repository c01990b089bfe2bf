using System.Net;

namespace EVTARA.FIT.Communication.Streams
{
    /// <summary>
    /// A message recieved over UDP.
    /// </summary>
    public interface IUDPMessage
    {
        /// <summary>
        /// The raw data of the UDP packet (without the FIT network.v1 message for TCP messages).
        /// </summary>
        byte[] Payload { get; }

        /// <summary>
        /// The IP and port of the sender.
        /// </summary>
        IPEndPoint Endpoint { get; }
    }
}
