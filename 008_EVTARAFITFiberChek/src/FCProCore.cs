using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;

namespace EVTARA.FIT.FiberChek
{
    /// <summary>
    /// The core's shared services: the application (install directory, database, thread marshaller, report saving),
    /// the profile and calibration store, and the core's logger.
    /// </summary>
    public static class FCProCore
    {
        private static readonly FCPDatabase _database = new FCPDatabase();

        public static readonly log4net.ILog Logger = log4net.LogManager.GetLogger("FCProCore");

        /// <summary>
        /// The profile and calibration store.
        /// </summary>
        public static FCPDatabase DB
        {
            get { return _database; }
        }

        /// <summary>
        /// The name with each character that a file name can't hold replaced by an underscore.
        /// </summary>
        public static string ToSafeFileName(string name)
        {
            return MiscUtils.MakeValidFileName(name, "_");
        }

        /// <summary>
        /// The application's part of the core.
        /// </summary>
        public static class App
        {
            public static string InstallDirectory
            {
                get { return FCProEnvironment.InstallDirectory; }
            }

            public static FCPDatabase FCPDatabase
            {
                get { return _database; }
            }

            public static IThreadMarshaller ThreadMarshaller
            {
                get { return ThreadMarshallerService.GetThreadMarshaller(); }
            }

            /// <summary>
            /// Writes the report to the file in the given format, with its support files if asked.
            /// </summary>
            public static void SaveInspectionReport(InspectionReport report, string filePath, ReportFormat format, bool withSupportFiles)
            {
                report.WriteToDisk(filePath, format, withSupportFiles);
            }

            /// <summary>
            /// Tests the fiber under the microscope against the profile and tells the callbacks how it goes. The SCF
            /// microscope inspects on the device, with the profile and whether to find defects outside the zones;
            /// scratch view and centration are options of an analysis on this host, which the SCF microscope leaves to the device.
            /// </summary>
            public static void TestFiber(MicroscopeBase microscope, InspectionProfile profile, IInspectionCallbacks callbacks, bool scratchView,
                bool findDefects, bool doCentration, double horizontalCentrationLimit, double verticalCentrationLimit, int? radialCentrationLimitUM)
            {
                var scfMic = (SCFMicroscope)microscope;
                if (scfMic.Profile != profile)
                {
                    scfMic.Profile = profile;
                }
                if (scfMic.InspectOutsideZones != findDefects)
                {
                    scfMic.InspectOutsideZones = findDefects;
                }
                callbacks.InspectionStarted();
                CombinedInspectionResult result;
                scfMic.RunInspection(out result);
                callbacks.InspectionCaptureCompleted();
                callbacks.InspectionCompleted(null, result);
            }
        }
    }
}
