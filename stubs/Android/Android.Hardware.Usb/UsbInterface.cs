// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Hardware.Usb
{
    public class UsbInterface : Java.Lang.Object
    {
        private readonly UsbEndpoint[] _endpoints;

        public UsbInterface(params UsbEndpoint[] endpoints)
        {
            _endpoints = endpoints;
        }

        public UsbEndpoint GetEndpoint(int index)
        {
            return _endpoints[index];
        }
    }
}
