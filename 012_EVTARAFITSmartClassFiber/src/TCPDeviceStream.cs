using System.Threading;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons.Threading;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// A TCP byte stream to one data port of a device (e.g. a Pacu port), carrying the port's hardware ID and stream format.
    /// </summary>
    public class TCPDeviceStream : TCPClientStream
    {
        private ThreadProcQueue<byte[]> _receivedQueue;

        /// <summary>
        /// Gets or sets the milliseconds to wait after each send, so the device can keep up.
        /// </summary>
        public static int SendSleepMS { get; set; }

        /// <param name="useDedicatedReadThread">If true, received messages are raised on a thread of their own,
        /// so that handling them never holds up reading the socket.</param>
        public TCPDeviceStream(string ipAddress, int port, HardwareID hardwareID, string streamFormat, bool useDedicatedReadThread)
            : base(ipAddress, port)
        {
            Properties["HardwareID"] = hardwareID;
            if (streamFormat != null)
            {
                Properties["StreamFormat"] = streamFormat;
            }

            if (useDedicatedReadThread)
            {
                _receivedQueue = new ThreadProcQueue<byte[]>(msg => base.RaiseMessageReceived(msg));
                _receivedQueue.Start();
            }
        }

        public override void Send(byte[] msg)
        {
            base.Send(msg);

            if (SendSleepMS > 0)
            {
                Thread.Sleep(SendSleepMS);
            }
        }

        protected override void RaiseMessageReceived(byte[] msg)
        {
            if (_receivedQueue != null)
            {
                _receivedQueue.Enqueue(msg);
            }
            else
            {
                base.RaiseMessageReceived(msg);
            }
        }

        protected override void DisposeImpl()
        {
            base.DisposeImpl();

            if (_receivedQueue != null)
            {
                _receivedQueue.Terminate();
            }
        }
    }
}
