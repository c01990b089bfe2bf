/*
 * Compile-time string names for stream formats, usable as switch labels and attribute arguments.
 */
namespace EVTARA.FIT.Devices
{
    public static class StreamFormats
    {
        public const string SCF = "SCF";
        public const string Minnow = "Minnow";
        public const string PowerChek = "PowerChek";
        public const string ENI = "ENI";
    }
}
