// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Hardware.Usb
{
    public enum UsbAddressing
    {
        Out = 0x00,
        In = 0x80,
    }
}
