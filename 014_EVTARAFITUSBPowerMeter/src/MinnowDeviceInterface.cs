using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Device interface of a USB "Minnow" power meter: its 8-byte HID reports are turned into messages by the
    /// <see cref="MinnowMessageProcessor"/>. The device is of an MP series model, which it reports when asked,
    /// and must be unlocked.
    /// </summary>
    class MinnowDeviceInterface : DefaultDeviceInterface, IOPMDeviceInterface
    {
        internal MinnowDeviceInterface(IMessageStream<byte[]> byteStream, object discoverer)
            : base(new OPMByteStreamAdapter(byteStream), new InputStreamAdapter(), new MinnowMessageProcessor())
        {
            _discoverer = discoverer;
            _modelInfo = "HID";
        }

        public bool PerformUnlock
        {
            get { return true; }
        }

        public bool IsORCA
        {
            get { return false; }
        }

        public bool IsOLP87
        {
            get { return false; }
        }

        public string SerialNumber { get; set; }
    }
}
