// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Graphics
{
    public struct AndroidBitmapInfo
    {
        public uint Width;
        public uint Height;
        public uint Stride;
    }
}
