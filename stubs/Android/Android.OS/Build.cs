// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.OS
{
    /// <summary>Information about the device, here the machine that runs the Android host.</summary>
    public static class Build
    {
        public static string Manufacturer { get { return "Android host"; } }

        public static string Model { get { return System.Environment.MachineName; } }

        public static string Product { get { return System.Environment.MachineName; } }

        public static string Fingerprint { get { return Manufacturer + "/" + Product + ":" + VERSION.Release; } }

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.P; } }

            public static string Release { get { return "9"; } }
        }
    }
}
