// Stand-in for the Android host: the program that does Android's part for the app (see Host).
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace AndroidHost
{
    /// <summary>
    /// Starts the app as Android does when its icon is tapped, then takes typed touches from standard input until
    /// `quit` (or the end of the input). Usage: AndroidHost.exe [--devices] [--wifi] [--tablet] [app.dll]; by default the built
    /// FiberChekMobile.dll. --devices plugs the simulated devices (stubs/Devices) into the USB port; --wifi the Wi-Fi
    /// adapter alone, with a Minnow in its port B reached over TCP on 127.0.0.1:5005; --tablet makes
    /// the display a tablet's (its values-sw600dp resources win).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool plugDevices = args.Contains("--devices");
            bool plugWifi = args.Contains("--wifi");
            if (args.Contains("--tablet"))
                Android.Views.Display.MakeTablet();
            args = args.Where(a => a != "--devices" && a != "--wifi" && a != "--tablet").ToArray();
            var dll = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "../../../../../006_EVTARAFITFiberChekMobile/bin/Debug/net48/FiberChekMobile.dll"));
            // Type.GetType(an activity's assembly-qualified name) finds the app assembly loaded from its own folder.
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == e.Name);
            var host = new Host(Assembly.LoadFrom(dll), Path.Combine(Path.GetDirectoryName(dll), "Resources"));
            host.Start();
            if (plugDevices)
                Devices.PlugIn();
            if (plugWifi)
                Devices.PlugInWifi();
            host.Run(Console.In);
            // Android ends the app's process, whatever threads it still runs.
            Environment.Exit(0);
            return 0;
        }
    }
}
