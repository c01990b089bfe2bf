using System;
using System.Collections.Generic;
using System.IO;
using EVTARA.FIT.FiberChek.Diagnostics;

namespace EVTARA.FIT.FiberChek
{
    /// <summary>
    /// Facts about this installation of the app: its name, the ID of the machine it runs on and its build.
    /// </summary>
    public static class FCProAppInfo
    {
        public const string AppName = "FiberChek Mobile";

        private static readonly object _machineIdLock = new object();
        private static Guid _machineID;

        /// <summary>
        /// The ID of this machine: made once and kept in the app's private files.
        /// </summary>
        public static Guid MachineID
        {
            get
            {
                lock (_machineIdLock)
                {
                    if (_machineID != Guid.Empty)
                        return _machineID;
                    var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MachineID");
                    if (!File.Exists(path) || !Guid.TryParse(File.ReadAllText(path).Trim(), out _machineID))
                    {
                        _machineID = Guid.NewGuid();
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        File.WriteAllText(path, _machineID.ToString());
                    }
                    return _machineID;
                }
            }
        }

        /// <summary>
        /// True on the company's own (development) machines.
        /// </summary>
        public static bool IsInternalMachine
        {
            get { return FCProEnvironment.IsInDevEnvironment; }
        }

        /// <summary>
        /// The build type named by the build properties' "BuildType"; Release when none is named.
        /// </summary>
        public static BuildType GetBuildType(IDictionary<string, string> buildProperties)
        {
            string value;
            BuildType buildType;
            if (buildProperties.TryGetValue("BuildType", out value) && Enum.TryParse(value, true, out buildType))
                return buildType;
            return BuildType.Release;
        }

        /// <summary>
        /// The version as shown to the user: "1.2.3" for a release, "1.2.3 Beta" for other builds.
        /// </summary>
        public static string GetBuildVersionName(IDictionary<string, string> buildProperties, Version version)
        {
            var name = version.ToString(3);
            var buildType = GetBuildType(buildProperties);
            return buildType == BuildType.Release ? name : name + " " + buildType;
        }
    }
}
