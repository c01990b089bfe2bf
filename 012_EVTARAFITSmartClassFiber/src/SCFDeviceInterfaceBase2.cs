using EVTARA.FIT.Communication;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Device interface over a byte stream only: an <see cref="SCFDeviceInterfaceBase"/> on the stream's SCF binary message stream.
    /// </summary>
    public class SCFDeviceInterfaceBase2 : SCFDeviceInterfaceBase
    {
        public SCFDeviceInterfaceBase2(IMessageStream<byte[]> byteStream) : base(byteStream)
        {
        }
    }
}
