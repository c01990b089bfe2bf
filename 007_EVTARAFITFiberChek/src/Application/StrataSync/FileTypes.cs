/*
 * Gives the string keys that name each kind of test data file sent to the sync service.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public static class FileTypes
    {
        public const string InspectionReport = "TESTDATA.Inspection Report";
        public const string JobStatusReport = "TESTDATA.Job Status Report";
        public const string Image = "TESTDATA.Image";
        /// <summary>
        /// The key for this constant is the Power one, so it does not match the identifier's name.
        /// </summary>
        public const string OPM = "TESTDATA.Power"; 
    }
}
