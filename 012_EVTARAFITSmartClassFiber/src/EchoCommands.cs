/*
 * Holds fixed text markers that each signal a finished operation, such as a load, save, import,
 * inspection run or clock sync.
 */
namespace EVTARA.FIT.SmartClassFiber
{
	public class EchoCommands
	{
		/// <summary>
		/// Being const, each value is copied into any calling assembly when it compiles, so
		/// changing one means rebuilding the code that reads it.
		/// </summary>
		public const string EchoLoadProfileMapComplete = "PROFILE_MAP_LOAD_COMPLETE";

		public const string EchoLoadCalsComplete = "CALIBRATIONS_LOAD_COMPLETE";

		public const string EchoSaveCalComplete = "CALIBRATION_SAVE_COMPLETE";

		public const string EchoLoadWaveComplete = "WAVLENGTH_LOAD_COMPLETE";

		public const string EchoSaveWaveComplete = "WAVLENGTH_SAVE_COMPLETE";

		public const string EchoLoadImportFileComplete = "IMPORT_FILE_COMPLETE";

		public const string EchoRunInspectionComplete = "RUN_INSPECTION_COMPLETE";

		public const string EchoSyncDateTimeComplete = "SYNC_DATETIME_COMPLETE";

		public const string EchoLoadConnectorMapComplete = "CONNECTOR_MAP_LOAD_COMPLETE";

		public const string EchoLoadConnectorTestComplete = "CONNECTOR_TEST_LOAD_COMPLETE";
	}
}
