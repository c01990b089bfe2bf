// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Hardware.Usb
{
    public class UsbDevice : Java.Lang.Object
    {
        private readonly UsbInterface[] _interfaces;

        public UsbDevice(string deviceName, int vendorId, int productId, params UsbInterface[] interfaces)
        {
            DeviceName = deviceName;
            VendorId = vendorId;
            ProductId = productId;
            _interfaces = interfaces;
        }

        public string DeviceName { get; private set; }

        public int VendorId { get; private set; }

        public int ProductId { get; private set; }

        public UsbInterface GetInterface(int index)
        {
            return _interfaces[index];
        }
    }
}
