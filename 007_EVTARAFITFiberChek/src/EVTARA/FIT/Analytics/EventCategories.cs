/*
 * Defines nine string constants naming analytics event categories; three of the values contain
 * spaces and differ from their member names.
 */
namespace EVTARA.FIT.Analytics
{
    public static class EventCategories
    {
        public const string Inspection = "Inspection";
        public const string OPM = "OPM";
        public const string Import = "Import";
        public const string SoftwareSetup = "Software Setup";
        public const string DeviceSetup = "Device Setup";
        public const string Other = "Other";
        public const string DeviceMonitor = "Device Monitor";
        public const string Jobs = "Jobs";
        public const string StrataSync = "StrataSync";
    }
}
