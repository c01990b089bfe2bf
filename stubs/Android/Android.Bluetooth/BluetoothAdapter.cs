// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Bluetooth
{
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
    }
}
