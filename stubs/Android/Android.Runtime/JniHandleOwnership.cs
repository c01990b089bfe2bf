// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }
}
