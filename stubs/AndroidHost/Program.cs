// Stand-in for the Android host: the program that does Android's part for the app (see Host).
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace AndroidHost
{
    /// <summary>
    /// Starts the app as Android does when its icon is tapped, then takes typed touches from standard input until
    /// `quit` (or the end of the input). Usage: AndroidHost.exe [--devices] [--tablet] [app.dll]; by default the built
    /// FiberChekMobile.dll. --devices plugs the simulated devices (stubs/Devices) into the USB port; --tablet makes
    /// the display a tablet's (its values-sw600dp resources win).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool plugDevices = args.Contains("--devices");
            if (args.Contains("--tablet"))
                Android.Views.Display.MakeTablet();
            args = args.Where(a => a != "--devices" && a != "--tablet").ToArray();
            var dll = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "../../../../../006_EVTARAFITFiberChekMobile/bin/Debug/net48/FiberChekMobile.dll"));
            // Type.GetType(an activity's assembly-qualified name) finds the app assembly loaded from its own folder.
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == e.Name);
            var host = new Host(Assembly.LoadFrom(dll), Path.Combine(Path.GetDirectoryName(dll), "Resources"));
            host.Start();
            if (plugDevices)
                Devices.PlugIn();
            host.Run(Console.In);
            // Android ends the app's process, whatever threads it still runs.
            Environment.Exit(0);
            return 0;
        }
    }
}
