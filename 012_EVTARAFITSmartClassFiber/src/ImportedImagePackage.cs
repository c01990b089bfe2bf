using System;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Data entity aggregating the information that may need to be imported from
    /// local or remote persistence into the view application.
    /// </summary>
    public class ImportedImagePackage
    {
        /// <summary>Data holder - test result image + feature map</summary>
        public class SingleTestResult
        {
            /// <summary>Test result image</summary>
            public VideoImage Image { get; set; }
            /// <summary>Feature map (defects)</summary>
            public VideoImage FeatureMap { get; set; }
        }

        /// <summary>Init</summary>
        public ImportedImagePackage()
        {
            LowMagResult = new SingleTestResult();
            HighMagResult = new SingleTestResult();
            ImportStatus = SmartFiberFileStatus.Success;
        }

        /// <summary>Low magnification test result for one connector</summary>
        public SingleTestResult LowMagResult { get; set; }
        /// <summary>Low magnification image</summary>
        public VideoImage LowMagImage { get { return LowMagResult.Image; } }
        /// <summary>Low magnification feature map</summary>
        public VideoImage LowMagFeatures { get { return LowMagResult.FeatureMap; } }

        /// <summary>High magnification test result for one connector</summary>
        public SingleTestResult HighMagResult { get; set; }
        /// <summary>High magnification image</summary>
        public VideoImage HighMagImage { get { return HighMagResult.Image; } }
        /// <summary>High magnification feature map</summary>
        public VideoImage HighMagFeatures { get { return HighMagResult.FeatureMap; } }

        /// <summary>XML test result</summary>
        public string TestResultXML { get; set; }

        /// <summary>Metadata as imported from BYTES_ANALYSIS</summary>
        public SmartFiberFile RawMetadata { get; set; }
        /// <summary>Metadata (converted from BYTES_ANALYSIS)</summary>
        public StorageMetadata Metadata
        {
            get
            {
                if ((RawMetadata != null) && (RawMetadata.Data != null))
                {
                    return StorageMetadata.Parse(System.Text.Encoding.UTF8.GetString(RawMetadata.Data));
                }

                return null;
            }
        }

        /// <summary>Stored Orca file read status</summary>
        public SmartFiberFileStatus ImportStatus { get; set; }
        public TestErrorCode TestErrorCode { get; set; }

        /// <summary>Single image stored by Orca</summary>
        public VideoImage SingleImage { get; set; }
        /// <summary>Associated optical data</summary>
        public StoredOPMData LinkedOPMData { get; set; }
    }

    /// <summary>
    /// Processed metadata coming from BYTES_ANALYSIS
    /// </summary>
    public class StorageMetadata
    {
        protected static readonly ILogger Logger = LoggingService.GetLogger(typeof(StoredImageInfo));

        /// <summary>InspectionResult</summary>
        public enum InspectionResult
        {
            /// <summary>PASS</summary>
            PASS = 1,

            /// <summary>FAIL</summary>
            FAIL = 2
        };

        /// <summary>File name</summary>
        public string DisplayName { get; private set; }
        /// <summary>Image format for the images inside it</summary>
        public EVTARA.FIT.FiberChek.Graphix.ImageFormat ImportFormat  { get; private set; }
        /// <summary>Which time did it happen</summary>
        public DateTime TimeStamp { get; set; }
        /// <summary>Report format as recorded</summary>
        public StoredInspectionFormat InspectionFormat { get; private set; }
        /// <summary>Focus 0..1</summary>
        public Double FocusValue { get; private set; }
        /// <summary>Focus Region</summary>
        public int FocusRegion { get; private set; }
        /// <summary>End result of the test</summary>
        public InspectionResult Result { get; private set; }
        /// <summary>Total number of fibers available</summary>
        public int NumFibers { get; private set; }
        /// <summary>Total number of rows</summary>
        public int NumRows { get; private set; }
        /// <summary>Total number of cols</summary>
        public int NumCols { get; private set; }
        /// <summary>MPO Profile used</summary>
        public string Profile { get; private set; }
        /// <summary>The used optical setting (calibration); only MPO</summary>
        public string OpticalSetting { get; private set; }
        /// <summary>The connector handle (MPO only)</summary>
        public string Connector { get; private set; }
        /// <summary>Device identified</summary>
        public string Device { get; private set; }

        /// <summary>
        /// Process the raw metadata provided by BYTES_ANALYSIS and
        /// convert them into a more user friendly object
        /// </summary>
        /// <param name="metadata">Raw data from BYTES_ANALYSIS</param>
        /// <returns>The processed metadata object</returns>
        public static StorageMetadata Parse(string metadata)
        {
            var sm = new StorageMetadata();
            // Default for storage on the device
            sm.FocusRegion = 4;

            var lines = metadata.Split('\r');
            string dateStamp = null;
            string timeStamp = null;
            foreach (var line in lines)
            // this is a single metadata element
            {
                var columns = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (columns.Length >= 2)
                // only basic malformatting check
                {
                    var value = columns[1].Trim();
                    var property = columns[0].Trim();
                    switch (property)
                    {
                        case "DISPLAYNAME":
                            sm.DisplayName = columns[1].Replace("\"", string.Empty).EscapeFileName();
                            break;
                        case "FCPROIMAGEFILETYPE":
                            sm.ImportFormat = EVTARA.FIT.FiberChek.Graphix.ImageFormat.PNG;
                            switch (value)
                            {
                                case "PNG":
                                    sm.ImportFormat = EVTARA.FIT.FiberChek.Graphix.ImageFormat.PNG;
                                    break;
                                case "BMP":
                                    sm.ImportFormat = EVTARA.FIT.FiberChek.Graphix.ImageFormat.BMP;
                                    break;
                                case "JPG":
                                    sm.ImportFormat = EVTARA.FIT.FiberChek.Graphix.ImageFormat.JPG;
                                    break;
                            }
                            break;
                        case "FCPROREPORTFORMAT":
                            sm.InspectionFormat = (StoredInspectionFormat)Enum.Parse(typeof(StoredInspectionFormat), value, true);
                            break;
                        case "DATESTAMP":
                            dateStamp = value;
                            break;
                        case "TIMESTAMP":
                            timeStamp = value;
                            break;
                        case "FOCUSVALUE":
                            sm.FocusValue = ((double) int.Parse(value, System.Globalization.CultureInfo.InvariantCulture)) / 255d;
                            break;
                        case "FOCUSREGION":
                            sm.FocusRegion = int.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case "RESULT":
                            sm.Result = (StorageMetadata.InspectionResult)Enum.Parse(typeof(StorageMetadata.InspectionResult), value);
                            break;
                        case "NUMFIBERS":
                            sm.NumFibers = value.TryParseInt(-1);
                            break;
                        case "NUMROWS":
                            sm.NumRows = value.TryParseInt(-1);
                            break;
                        case "NUMCOLS":
                            sm.NumCols = value.TryParseInt(-1);
                            break;
                        case "DEVICE":
                            sm.Device = value;
                            break;
                        case "PROFILE":
                            sm.Profile = value;
                            break;
                        case "OPTICALCAL":
                            sm.OpticalSetting = value;
                            break;
                        case "CONNECTOR":
                            sm.Connector = value;
                            break;
                        default:
                            break;
                    }
                }
            }

            if (dateStamp != null && timeStamp != null)
            {
                try
                {
                    sm.TimeStamp = System.Convert.ToDateTime(dateStamp + " " + timeStamp, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    Logger.Error(
                        String.Format("Unable to parse date time {0} {1}, using current/date time instead", dateStamp, timeStamp), e);
                    sm.TimeStamp = System.DateTime.Now;
                }
            }
            return sm;
        }
    }
}
