/*
 * Writes fiber inspection reports to disk as HTML, as PDF or, in one edition, as transformed XML,
 * and reads an inspection result back out of a saved HTML report. Each write method resolves an
 * XSLT template and lets an XML generator and XSLTReportGenerator turn a CombinedInspectionResult
 * into an HTML stream. That stream goes to SaveFile, which writes the HTML; for PDF it also
 * converts the HTML, attaches JSON, applies a password and deletes the HTML. Consolidated reports
 * take the first cached result from InspectionResults, then build one detail page per fiber on
 * thread pool threads and wait for all of them before returning. Progress goes out through
 * ConsolidatedReportProgressUpdated and finished files through WriteToDiskCompleted, while a
 * manual reset event and a running flag let cache clearing and Dispose wait for background detail
 * work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Threading;
using System.Windows.Forms;
using System.Globalization;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Inspection.Reports
{
    public class InspectionReport : IDisposable
    {
        #region Class declarations
        /// <summary>
        /// Folder name under the system temp path whose top-level files Dispose deletes; it is
        /// separate from the InspectionResults cache directory.
        /// </summary>
        private const string ReportCache = "FCProCache";
        /// <summary>
        /// This event is fired when a report has been written to disk.
        /// </summary>
        public event EventHandler<WriteToDiskCompletedEventArgs> WriteToDiskCompleted;

        /// <summary>
        /// This event is fired during non-single report PDF generation.
        /// </summary>
        public event EventHandler<ConsolidatedReportEventArgs> ConsolidatedReportProgressUpdated;

        /// <summary>
        /// Set by CreateDetailReports when it is called with notifyThreadComplete; ClearResultCache
        /// and Dispose block on it while backGroundThreadRunning is true. As a manual reset event,
        /// once set it stays signalled for every later waiter.
        /// </summary>
        private ManualResetEvent backgroundThreadComplete = new ManualResetEvent(false);
        private bool backGroundThreadRunning = false;
        /// <summary>
        /// Captures the calling thread's UI culture at the start of each write.
        /// </summary>
        private CultureInfo mainThreadUICulture;
        private InspectionResultCollection _results;
        private IThreadMarshaller _threadMarshaller;
        public CultureInfo ReportCulture { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Defaults: merge PDFs, merge in background and generate details are all on, and
        /// ReportCulture is the constructing thread's culture. InspectionResults stays null until
        /// it is assigned or a cache directory constructor is used, so RemoveLast and consolidated
        /// reports need it set first.
        /// </summary>
        public InspectionReport()
        {
            // actually still need this in order to create the xml and html report
            _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();
            MergePDFs = true;
            MergePDFsInBackground = true;
            GenerateDetails = true;
            ConnectorItemJsonStrings = new List<String>();
            ReportCulture = Thread.CurrentThread.CurrentCulture;
        }

        public InspectionReport(string cacheDir) : this()
        {
            // The result collection lives in the given cache directory; DoClearResultCache later
            // deletes that directory.
            _results = new InspectionResultCollection(cacheDir);
            _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();
            ConnectorItemJsonStrings = new List<String>();
        }

        /// <summary>
        /// Overrides two of the defaults set by the parameterless constructor;
        /// MergePDFsInBackground stays true.
        /// </summary>
        public InspectionReport(string cacheDir, bool mergePDFs, bool generateDetails) : this(cacheDir)
        {
            MergePDFs = mergePDFs;
            GenerateDetails = generateDetails;
            ConnectorItemJsonStrings = new List<String>();
        }
        #endregion

        #region Properties
        /// <summary>
        /// A new array is built on every read, so a caller can change the one it gets without
        /// affecting others.
        /// </summary>
        public static ReportFormat[] AvailableFormats
        {
            get { return new ReportFormat[] {ReportFormat.HTML, ReportFormat.PDF}; }
        }

        public DateTime CalibrationDate { get; set; }

        public string DeviceType { get; set; }

        public IUserInfo UserInfo { get; set; }

        /// <summary>
        /// Needed for the XML report layout
        /// </summary>
        public MicroscopeBase SelectedMicroscope { get; set; }

        public CombinedInspectionResult CombinedInspectionResult { get; set; }

        public ReportLayout ReportLayout { get; set; }

        /// <summary>
        /// Set by WriteToDisk and WriteOpticalReportToDisk to the format of the write in progress,
        /// and left at that value afterwards.
        /// </summary>
        public ReportFormat ReportFormat { get; private set; }

        public string PDFPassword { get; set; }

        /// <summary>
        /// Generate a single PDF from all the actual and detail PDF files.
        /// </summary>
        public bool MergePDFs { get; set; }
        /// <summary>
        /// Generate the PDF's for the detail reports in parallel using the Thread Pool
        /// </summary>
        public bool MergePDFsInBackground { get; set; }
        /// <summary>
        /// Generate detail reports (non-SingleFiber)
        /// </summary>
        public bool GenerateDetails { get; set; }

        /// <summary>
        /// JSON Data Associated with Report
        /// </summary>
        public string ConsolidatedJSONData { get; set; }

        /// <summary>
        /// Connector Item JSON for single fiber reports.
        /// </summary>
        public List<String> ConnectorItemJsonStrings { get; set; }

        /// <summary>
        /// Comment entered in Results Screen in single fiber mode.
        /// </summary>
        public string ConnectorComments { get; set; }

        /// <summary>
        /// The getter can return null when the parameterless constructor was used and nothing has
        /// been assigned; the setter refuses null with ArgumentNullException.
        /// </summary>
        public InspectionResultCollection InspectionResults
        {
            get
            {
                return _results;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _results = value;
            }
        }
        #endregion

        #region Class Methods

        /// <summary>
        /// Deletes the entry with the greatest index from the result cache; InspectionResults must
        /// be set before this is called.
        /// </summary>
        public void RemoveLast()
        {
            _results.Delete(_results.GreatestIndex);
        }

        /// <summary>
        /// Returns silently when no collection exists. Without background work the cache is cleared
        /// on the calling thread; otherwise a thread pool item waits on backgroundThreadComplete
        /// before clearing, and this call returns at once.
        /// </summary>
        public void ClearResultCache()
        {
            if (_results == null)
            {
                return;
            }

            if (backGroundThreadRunning == false)
            {
                DoClearResultCache();
            }
            else
            {
                ThreadPool.QueueUserWorkItem((o) =>
                {
                    //Wait for the background reports to finish
                    backgroundThreadComplete.WaitOne();
                    DoClearResultCache();
                });
            }
        }

        /// <summary>
        /// Entries are deleted before their directory. Any failure is logged as a warning and
        /// swallowed, so a partly cleared cache does not stop the caller.
        /// </summary>
        private void DoClearResultCache()
        {
            try
            {
                _results.DeleteAll();
                MiscUtils.DeleteDirectory(_results.CacheDirectory);
            }
            catch (Exception e)
            {
                FCProCore.Logger.Warn("Error clearing result cache.", e);
            }
        }

        /// <summary>
        /// Called by WriteToDisk to save a copy of the Inspection Details HTML.
        /// Note that this code could easily be moved to the xsl code to move this to the xsl side.
        /// </summary>
        public string CreateInspectionDetails(string reportTemplate)
        {
            // Renders the combined result through InspectionDetailsXMLGenerator as HTML, with no
            // output file name, no support files and no folder, and returns the text instead of
            // writing a file.
            XSLTReportGenerator reportGenerator = new XSLTReportGenerator();
            InspectionDetailsXMLGenerator xmlGenerator = new InspectionDetailsXMLGenerator(UserInfo, ReportFormat.HTML);

            using (Stream memStream = reportGenerator.CreateXSLTReport(CombinedInspectionResult, xmlGenerator, reportTemplate, String.Empty, false, String.Empty))
            {
                using (MemoryStream returnStream = new MemoryStream())
                {
                    // Disposing this writer also closes returnStream, but ToArray still returns
                    // the contents of a closed MemoryStream, so the read below works.
                    using (StreamWriter writer = new StreamWriter(returnStream, System.Text.Encoding.UTF8))
                    {
                        memStream.CopyTo(returnStream);
                    }

                    // Decoded as UTF-8; Encoding.GetString keeps a leading byte order mark as a
                    // character, so one emitted by the transform would appear at the start of the
                    // string.
                    return System.Text.Encoding.UTF8.GetString(returnStream.ToArray());
                }
            }
        }

        /// <summary>
        /// This method will write the report to the specified location.
        /// </summary>
        /// <param name="fileFullPath">Full path to the file name.</param>
        /// <param name="format">PDF or HTML</param>
        /// <param name="saveSupportFiles">Whether to save the report's support files.</param>
        public void WriteToDisk(string fileFullPath, ReportFormat format, bool saveSupportFiles)
        {
            try
            {
                ReportFormat = format;
                mainThreadUICulture = Thread.CurrentThread.CurrentUICulture;
                // Both templates are resolved before any file work. A missing single-fiber
                // template throws for every layout, while a missing consolidated template throws
                // only for the Consolidated layout.
                string singleReportTemplate = GetSingleFiberTemplate();
                string multiReportTemplate = GetConsolidatedTemplate();

                string reportName = Path.GetFileNameWithoutExtension(fileFullPath);

                // The name and the full path are checked against different sets: characters such
                // as '*' or '?' fail only the file name check.
                if (reportName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1 ||
                    fileFullPath.IndexOfAny(Path.GetInvalidPathChars()) != -1)
                {
                    throw new Exception(String.Format("Filename contains invalid characters [{0}]", fileFullPath));
                }
                string reportFolder = Path.GetDirectoryName(fileFullPath);

                // A newly created folder gets full-control access; an existing folder is left as
                // it is.
                if (!Directory.Exists(reportFolder))
                {
                    Directory.CreateDirectory(reportFolder);
                    MiscUtils.SetDirectoryAccessFullControl(reportFolder);
                }

                // The extension comes from the enum name, so PDF gives ".pdf" and HTML gives
                // ".html"; only the BT edition with the BTAlmeTraXml layout switches to ".xml".
                string reportExtension = "." + format.ToString().ToLower();
                if(FCProEnvironment.IsBTEdition)
                {
                    if (ReportLayout == ReportLayout.BTAlmeTraXml)
                    {
                        reportExtension = ".xml";
                    }
                }

                // Any extension the caller supplied is replaced: "Reports\a.txt" written as PDF
                // becomes "Reports\a.pdf".
                fileFullPath = Path.Combine(reportFolder, reportName + reportExtension);

                switch (ReportLayout)
                {
                    case ReportLayout.Standard:
                        {
                            XSLTReportGenerator reportGenerator = new XSLTReportGenerator();
                            // The single-fiber generator gets calibration date, device type, fiber
                            // name and a back reference to this report.
                            SingleFiberXMLGenerator xmlGenerator = new SingleFiberXMLGenerator(UserInfo, format);
                            xmlGenerator.CalibrationDate = CalibrationDate;
                            xmlGenerator.DeviceType = DeviceType;
                            xmlGenerator.ReportManager = this;
                            xmlGenerator.FiberName = this.CombinedInspectionResult.FiberName;

                            using (Stream memStream = reportGenerator.CreateXSLTReport(this.CombinedInspectionResult, xmlGenerator, singleReportTemplate, Path.GetFileName(fileFullPath), saveSupportFiles, reportFolder))
                            {
                                // JSON stored on the result under "JSONData" is passed along;
                                // SaveFile attaches it only when the output is PDF.
                                string jsonData = this.CombinedInspectionResult.AuxInfoPersistent.GetString("JSONData");
                                SaveFile(fileFullPath, format, memStream, jsonData);                                       
                            }
                            break;
                        }
                    case ReportLayout.Consolidated:
                        {
                            // CreateMultiFiberReport writes the consolidated page and, for HTML,
                            // every detail page before it returns.
                            CreateMultiFiberReport(format, multiReportTemplate, singleReportTemplate, saveSupportFiles, reportFolder, reportName, fileFullPath);
                        }
                        break;
                    case ReportLayout.BTAlmeTraXml:
                        {
                            // Outside the BT edition this layout writes nothing and raises no
                            // event.
                            if (FCProEnvironment.IsBTEdition)
                            {
                                string xsltTemplate = Path.Combine(FCProCore.App.InstallDirectory, Properties.Settings.Default.Reporting_BTAlmeTraTemplate);
                                CreateBTAlmeTraXML(fileFullPath, xsltTemplate);
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Every failure, in any layout, is reported as a consolidated Error status with
                // zero counts before the exception is passed on to the caller.
                RaiseConsolidatedReportStatusUpdate(ConsolidatedReportStatus.Error, 0, 0, "", format);
                throw;
            }
        }

        /// <summary>
        /// Write an optical report, built from XML data with the given template, to disk.
        /// </summary>
        /// <param name="xmlData">xml data for the report.</param>
        /// <param name="fileFullPath">Full path to the file name.</param>
        /// <param name="format">PDF or HTML</param>
        public void WriteOpticalReportToDisk(System.IO.MemoryStream xmlData, string fileFullPath, ReportFormat format, string jsonData, string opticalReportTemplate)
        {
            try
            {
                // Follows the same naming and folder rules as WriteToDisk, but the XML is supplied
                // by the caller and rendered with the caller's template.
                ReportFormat = format;
                mainThreadUICulture = Thread.CurrentThread.CurrentUICulture;

                string reportName = Path.GetFileNameWithoutExtension(fileFullPath);
                if (reportName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1 ||
                    fileFullPath.IndexOfAny(Path.GetInvalidPathChars()) != -1)
                {
                    throw new Exception(String.Format("Filename contains invalid characters [{0}]", fileFullPath));
                }
                string reportFolder = Path.GetDirectoryName(fileFullPath);

                if (!Directory.Exists(reportFolder))
                {
                    Directory.CreateDirectory(reportFolder);
                    MiscUtils.SetDirectoryAccessFullControl(reportFolder);
                }

                string reportExtension = "." + format.ToString().ToLower();

                fileFullPath = Path.Combine(reportFolder, reportName + reportExtension);
                XSLTReportGenerator reportGenerator = new XSLTReportGenerator();
                using (Stream memStream = reportGenerator.CreateXSLTReport(xmlData, opticalReportTemplate))
                {
                    SaveFile(fileFullPath, format, memStream, jsonData);
                }
            }
            catch (Exception ex)
            {
                // Unlike WriteToDisk, failures here are only logged: the caller gets no exception
                // and no Error status event.
                FCProCore.Logger.Error(ex);
            }
        }


        /// <summary>
        /// From an HTML file, extract the CombinedInspectionResult, and LowMag and HighMag images from the 
        /// Base64 encoded PNG strings embedded in the HTML (var sCombinedInspectionResult, var sLowMagFile, var sHighMagFile)
        /// </summary>
        public static CombinedInspectionResult ExtractCIRFromFile(string htmlFile)
        {
            CombinedInspectionResult cir = null;
            int matchCount = 0;
            string line = null;

            string combinedInspectionResultStr = null;
            string lowMagFileStr = null;
            string lowMagOverlayStr = null;
            string highMagFileStr = null;
            string highMagOverlayStr = null;
            string scratchViewFileStr = null;

            // Each pattern matches a script line that starts a quoted assignment to one variable,
            // up to and including the opening quote; the value must be on that same line.
            Regex combinedInspectionResultFinder = new Regex(@"^\s*var\s+sCombinedInspectionResult\s*=\s*""");
            Regex lowMagFileFinder = new Regex(@"^\s*var\s+sLowMagFile\s*=\s*""");
            Regex lowMagOverlayFinder = new Regex(@"^\s*var\s+sLowMagOverlay\s*=\s*""");
            Regex highMagFileFinder = new Regex(@"^\s*var\s+sHighMagFile\s*=\s*""");
            Regex highMagOverlayFinder = new Regex(@"^\s*var\s+sHighMagOverlay\s*=\s*""");
            Regex highMagScratchViewFinder = new Regex(@"^\s*var\s+sHighMagScratchView\s*=\s*""");

            using (StreamReader reader = File.OpenText(htmlFile))
            {
                // A variable already found is not tested again, and reading stops as soon as six
                // values have been counted, so the rest of a large report is skipped.
                while ((line = reader.ReadLine()) != null)
                {
                    if (combinedInspectionResultStr == null)
                    {
                        combinedInspectionResultStr = TryGetBase64String(combinedInspectionResultFinder, line, ref matchCount);
                    }
                    if (lowMagFileStr == null)
                    {
                        lowMagFileStr = TryGetBase64String(lowMagFileFinder, line, ref matchCount);
                    }
                    if (lowMagOverlayStr == null)
                    {
                        lowMagOverlayStr = TryGetBase64String(lowMagOverlayFinder, line, ref matchCount);
                    }
                    if (highMagFileStr == null)
                    {
                        highMagFileStr = TryGetBase64String(highMagFileFinder, line, ref matchCount);
                    }
                    if (highMagOverlayStr == null)
                    {
                        highMagOverlayStr = TryGetBase64String(highMagOverlayFinder, line, ref matchCount);
                    }
                    if (scratchViewFileStr == null)
                    {
                        scratchViewFileStr = TryGetBase64String(highMagScratchViewFinder, line, ref matchCount);
                    }
                    // matchCount rises only when a variable is first found, so 6 means all six
                    // values are in hand.
                    if (matchCount == 6)
                    {
                        break;
                    }
                }
            }

            // A missing or empty result string, or one that deserializes to null, leads to an
            // empty result with blank low and high magnification results, so the images below can
            // still be attached.
            if (!String.IsNullOrEmpty(combinedInspectionResultStr))
            {
                Stream combinedInspectionResult = MiscUtils.Base64ToStream(combinedInspectionResultStr);
                CombinedInspectionResult.Deserialize(combinedInspectionResult, out cir, true);
            }
            if (cir == null)
            {
                cir = new CombinedInspectionResult();
                cir.LowMagResult = new SingleInspectionResult();
                cir.HighMagResult = new SingleInspectionResult();
            }

            // An image is attached only when its picture or its overlay was found; the metadata
            // comes from the result's persistent property bag under the given key.
            if (cir.LowMagResult != null)
            {
                FCProImage img = RebuildFCProImage(lowMagFileStr, lowMagOverlayStr, "LowMagImage.Metadata", cir.AuxInfoPersistent);
                if (img != null)
                {
                    cir.LowMagResult.Image = img;
                }
            }

            if (cir.HighMagResult != null)
            {
                FCProImage img = RebuildFCProImage(highMagFileStr, highMagOverlayStr, "HighMagImage.Metadata", cir.AuxInfoPersistent);
                if (img != null)
                {
                    cir.HighMagResult.Image = img;
                }
            }

            // The scratch view has no overlay string of its own and borrows the high magnification
            // overlay when one exists.
            FCProImage highMagScratchView = RebuildFCProImage(scratchViewFileStr, null, "HigMagScratchView.Metadata", cir.AuxInfoPersistent);
            if (highMagScratchView != null)
            {
                if (cir.HighMagResult != null && cir.HighMagResult.Image != null)
                {
                    highMagScratchView.Overlay = cir.HighMagResult.Image.Overlay;
                }
                cir.HighMagScratchView = highMagScratchView;
            }

            return cir;
        }

        /// <summary>
        /// For the line var sLowMagFile = "abc"; the pattern matches through the opening quote, the
        /// rest is abc"; and trimming trailing quotes and semicolons leaves abc. A line that ends
        /// right after the opening quote fails the length check, returns null and leaves the count
        /// unchanged.
        /// </summary>
        private static string TryGetBase64String(Regex regex, string line, ref int matchCount)
        {
            string base64Str = null;
            Match match = regex.Match(line);
            if (match.Success && match.Length < line.Length)
            {
                base64Str = line.Substring(match.Length).TrimEnd(new char[] { '\"', ';' });
                matchCount++;
            }
            return base64Str;
        }

        /// <summary>
        /// Returns null when both strings are null or whitespace. Otherwise it builds an image from
        /// whichever parts decoded, with the stored metadata or a fresh ImageMetadata when the bag
        /// has none under the key.
        /// </summary>
        private static FCProImage RebuildFCProImage(string imageBase64, string overlayBase64, string metadataKey, PropertyBag propBag)
        {
            FCProImage img = null;
            Image bitmap = null;
            GraphicOverlay overlay = null;

            if (!MiscUtils.IsNullOrWhiteSpace(imageBase64))
            {
                bitmap = GetBitmapFromBase64(imageBase64);
            }

            if (!MiscUtils.IsNullOrWhiteSpace(overlayBase64))
            {
                overlay = GetOverlayFromBase64(overlayBase64);
            }
            if (bitmap != null || overlay != null)
            {
                img = new FCProImage();
                img.Image = bitmap;
                img.Overlay = overlay;
                ImageMetadata imgMd = propBag.Get(metadataKey) as ImageMetadata;
                if (imgMd == null)
                {
                    imgMd = new ImageMetadata();
                }
                img.Metadata = imgMd;
            }
            return img;
        }

        /// <summary>
        /// The base64 text is decoded to bytes and handed to the current graphics engine as a
        /// stream; the stream is not disposed here.
        /// </summary>
        private static Image GetBitmapFromBase64(string base64)
        {
            MemoryStream memStream = new MemoryStream(Convert.FromBase64String(base64));
            return GraphicsEngine.Current.FromStream(memStream);
        }

        /// <summary>
        /// Overlay text is base64 of compressed bytes, so it is decompressed before binary
        /// deserialization through MappedSerializationBinder. An object that is not a
        /// GraphicOverlay yields null.
        /// </summary>
        private static GraphicOverlay GetOverlayFromBase64(string base64)
        {
            GraphicOverlay overlay = null;
            MemoryStream memStream = MiscUtils.Decompress(new MemoryStream(Convert.FromBase64String(base64)));
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            formatter.Binder = new MappedSerializationBinder();
            overlay = formatter.Deserialize(memStream) as GraphicOverlay;
            return overlay;
        }
        #endregion

        #region Private Class Methods

        /// <summary>
        /// The path is returned even when the file is missing, as long as the layout is not
        /// Consolidated, so other layouts do not depend on this template.
        /// </summary>
        private string GetConsolidatedTemplate()
        {
            string multiReportTemplate = Path.Combine(FCProCore.App.InstallDirectory, Properties.Settings.Default.Reporting_ConsolidatedTemplate);
            if (!File.Exists(multiReportTemplate) && ReportLayout == ReportLayout.Consolidated)
            {
                throw new Exception(String.Format("Unable to create report because the template {0} does not exist", multiReportTemplate));
            }
            return multiReportTemplate;
        }

        /// <summary>
        /// The BT edition reads a separate setting. It is static so detail jobs on pool threads can
        /// resolve the template themselves, and each call checks the file again.
        /// </summary>
        internal static string GetSingleFiberTemplate()
        {
            string singleReportTemplateName;
            if (FCProEnvironment.IsBTEdition)
            {
                singleReportTemplateName = Properties.Settings.Default.Reporting_StandardTempate_BT;
            }
            else
            {
                singleReportTemplateName = Properties.Settings.Default.Reporting_StandardTemplate;
            }
            string singleReportTemplate = Path.Combine(FCProCore.App.InstallDirectory, singleReportTemplateName);
            if (!File.Exists(singleReportTemplate))
            {
                throw new Exception(String.Format("Unable to create report because the template {0} does not exist", singleReportTemplate));
            }
            return singleReportTemplate;
        }

        /// <summary>
        /// OLTS85 reports use a fixed file name in the install directory, and all others use the
        /// configured one; a missing file throws.
        /// </summary>
        public static string GetOpticalReportTemplate(bool isOLTS85)
        {
            string opticalReportTemplate = Path.Combine(FCProCore.App.InstallDirectory, isOLTS85 ? "OLTS85Report.xslt" : Properties.Settings.Default.Reporting_OpticalTemplate);
            if (!File.Exists(opticalReportTemplate))
            {
                throw new Exception(String.Format("Unable to create report because the template {0} does not exist", opticalReportTemplate));
            }
            return opticalReportTemplate;
        }

        /// <summary>
        /// The HTML is always written first, beside the target with an .html extension. For HTML
        /// the event reports that file. For PDF the HTML is converted into fileFullPath, the
        /// attachment and password steps then modify that file in place, the event reports the PDF
        /// path and the HTML is deleted last. For any other format only the HTML is written and no
        /// event is raised.
        /// </summary>
        private void SaveFile(string fileFullPath, ReportFormat format, Stream file, string jsonData)
        {
            string htmlFile = SaveHtml(fileFullPath, format, file);


            if (format == ReportFormat.HTML)
            {
                if (WriteToDiskCompleted != null)
                {
                    WriteToDiskCompleted(this, new WriteToDiskCompletedEventArgs(htmlFile, ReportFormat.HTML));
                }
            }
            if (format == ReportFormat.PDF)
            {
                var converter = PDFEngine.Current;
                converter.HtmlToPdf(htmlFile, fileFullPath);

                // A null, empty or whitespace JSON string adds no attachment.
                if (format == ReportFormat.PDF && !string.IsNullOrWhiteSpace(jsonData))
                {
                    //Attach JSON at this point.
                    converter.AddPdfAttachment(fileFullPath, "JSONData", System.Text.Encoding.UTF8.GetBytes(jsonData));
                }

                //Add PDF password protection
                if (!MiscUtils.IsNullOrWhiteSpace(PDFPassword))
                {
                    AddPDFPassword(fileFullPath);
                }

                // Subscribers are notified before the intermediate HTML file is removed.
                if (WriteToDiskCompleted != null)
                {
                    WriteToDiskCompleted(this, new WriteToDiskCompletedEventArgs(fileFullPath, ReportFormat.PDF));
                }

                // Delete html file when generating PDF reports
                File.Delete(htmlFile);
            }
        }

        private void AddPDFPassword(string filePath)
        {
            PDFEngine.Current.AddPdfPassword(filePath, PDFPassword);
        }

        /// <summary>
        /// "Reports\a.pdf" becomes "Reports\a.html" in the same folder, and an existing file with
        /// that name is overwritten.
        /// </summary>
        private static string SaveHtml(string fileFullPath, ReportFormat format, Stream file)
        {
            string htmlFile = Path.ChangeExtension(fileFullPath, "html");
            string tempReportFolder = Path.GetDirectoryName(htmlFile);
            if (!Directory.Exists(tempReportFolder))
            {
                Directory.CreateDirectory(tempReportFolder);
            }
            using (FileStream fileStream = File.Create(htmlFile))
            {
                // Write the UTF-8 byte order mark
                fileStream.WriteByte(0xef);
                fileStream.WriteByte(0xbb);
                fileStream.WriteByte(0xbf);

            	// The report stream is copied from its current position, after the three mark
            	// bytes.
            	file.CopyTo(fileStream);
            }
            return htmlFile;
        }

        /// <summary>
        /// Opens an existing cache file, throwing if it is missing, and returns null when the
        /// stored object is not a CombinedInspectionResult.
        /// </summary>
        internal static CombinedInspectionResult DeserializeFromCache(string fileName)
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            formatter.Binder = new MappedSerializationBinder();
            CombinedInspectionResult result = null;
            using (FileStream fsSource = File.Open(fileName, FileMode.Open))
            {
                result = formatter.Deserialize(fsSource) as CombinedInspectionResult;
            }
            return result;
        }


        /// <summary>
        /// Nothing is built when there are no subscribers. The event goes through the application's
        /// thread marshaller instead of being raised directly, which lets detail jobs on pool
        /// threads report progress.
        /// </summary>
        internal void RaiseConsolidatedReportStatusUpdate(ConsolidatedReportStatus status, int currentCount, int targetCount, string filePath, ReportFormat format)
        {
            if (ConsolidatedReportProgressUpdated != null)
            {
                ConsolidatedReportEventArgs eventArgs = new ConsolidatedReportEventArgs(status, currentCount, targetCount, filePath, format);
                FCProCore.App.ThreadMarshaller.Invoke(ConsolidatedReportProgressUpdated, this, eventArgs);
            }
        }

        /// <summary>
        /// This method will create a report which shows multiple fibers.
        /// </summary>
        /// <param name="fileFullPath">The file full path.</param>
        /// <param name="multiReportTemplate">The multi report template.</param>
        private void CreateMultiFiberReport(ReportFormat format, string multiReportTemplate, string singleReportTemplate, bool saveSupportFiles, string reportFolder, string reportName, string fileFullPath)
        {
            // The progress target is the result count times a per-fiber load: with MergePDFs on, 5
            // results give a target of 10; with it off, 15.
            int threadLoad = MergePDFs ? 2 : 3;
            RaiseConsolidatedReportStatusUpdate(ConsolidatedReportStatus.Started, 0, (_results.Count * threadLoad), null, format);            

            XSLTReportGenerator reportGenerator = new XSLTReportGenerator();
            MultiFiberXMLGenerator xmlGenerator = new MultiFiberXMLGenerator(UserInfo, format);
            xmlGenerator.JSONData = this.ConsolidatedJSONData;
            xmlGenerator.MergePDFs = MergePDFs;
            xmlGenerator.GenerateDetails = GenerateDetails;
            xmlGenerator.ReportManager = this;
            xmlGenerator.ReportFolder = reportFolder;

            CombinedInspectionResult cir = null;
            // The first index whose result is available supplies the data for the consolidated
            // page. If none is available, nothing is written and no completion event follows the
            // Started status.
            foreach (var item in _results.Indices)
            {
                _results.TryGet(item, out cir);
                if (cir != null) { break; }
            }

            if (cir != null)
            {
                string htmlReportPath = String.Empty;

                // A fresh list is handed to the generator before the transform; whatever entries
                // it holds afterwards become the detail pages built below for HTML.
                xmlGenerator.DetailInfo = new List<SingleFiberInfo>();

                using (Stream memStream = reportGenerator.CreateXSLTReport(cir, xmlGenerator, multiReportTemplate, Path.GetFileName(fileFullPath), saveSupportFiles, reportFolder))
                {
                    // For PDF, SaveFile raises WriteToDiskCompleted itself before the
                    // primary-complete status, and no detail pages are created on this path.
                    if (format == ReportFormat.PDF)
                    {
                        SaveFile(fileFullPath, format, memStream, this.ConsolidatedJSONData);
                        RaiseConsolidatedReportStatusUpdate(ConsolidatedReportStatus.PrimaryReportCompleted, 0, 0, fileFullPath, format);
                    }
                    else
                    {
                        // For HTML the path already ends in .html, so the page is written straight
                        // to fileFullPath.
                        htmlReportPath = SaveHtml(fileFullPath, format, memStream);
                    }
                }

                if (format == ReportFormat.HTML)
                {
                    if (GenerateDetails)
                    {
                        // Runs on the calling thread and blocks until every detail page is
                        // written; passing false leaves the background flag and event untouched.
                        CreateDetailReports(xmlGenerator.DetailInfo, false);
                    }

                    // The primary status and the completion event are raised only after the detail
                    // pages exist.
                    RaiseConsolidatedReportStatusUpdate(ConsolidatedReportStatus.PrimaryReportCompleted, 0, 0, htmlReportPath, format);

                    if (WriteToDiskCompleted != null)
                    {
                        WriteToDiskCompleted(this, new WriteToDiskCompletedEventArgs(htmlReportPath, ReportFormat.HTML));
                    }
                }
            }
        }

        class MultiFiberPDFInfo
        {
            public List<SingleFiberInfo> SingleReports { get; set; }
            public string HTMLFile { get; set; }
            public string FileFullPath { get; set; }
            public string JSONData { get; set; }
        }

        /// <summary>
        /// Describes one detail page job: CacheIndex selects both the cached result and the
        /// connector JSON, and File is the target path, whose extension SaveHtml turns into .html.
        /// </summary>
        internal class SingleFiberInfo
        {
            public int CacheIndex { get; set; }
            public ReportFormat Format { get; set; }
            public bool SaveSupportFiles { get; set; }
            public string Folder { get; set; }
            public string File { get; set; }
            public string FiberName { get; set; }
            public System.Threading.Semaphore Synch { get; set; }
        }

        /// <summary>
        /// The date uses the UI culture's short date pattern and the time is always 24-hour, so
        /// 2:05:09 in the afternoon gives "14:05:09" after the date. In a custom format ':' is the
        /// culture's time separator, so a culture that uses '.' yields "14.05.09".
        /// </summary>
        public static string FormatDate(DateTime timeStamp)
        {
            StringBuilder jscriptDateBuilder = new StringBuilder();

            // Format date in machine's reqion
            jscriptDateBuilder.Append(timeStamp.ToString(Thread.CurrentThread.CurrentUICulture.DateTimeFormat.ShortDatePattern, Thread.CurrentThread.CurrentUICulture));
            // Time is always HH:mm:ss
            jscriptDateBuilder.Append(" ");
            jscriptDateBuilder.Append(timeStamp.ToString("HH:mm:ss", Thread.CurrentThread.CurrentUICulture));

            return jscriptDateBuilder.ToString();
        }

        /// <summary>
        /// Its object parameter fits the thread pool callback signature. It runs the detail pages
        /// with notifyThreadComplete set, which releases waiters on backgroundThreadComplete, then
        /// reports SecondaryReportsCompleted.
        /// </summary>
        private void RunBackgroundReport(object state)
        {
            var reports = state as List<SingleFiberInfo>;

            CreateDetailReports(reports, true);
            RaiseConsolidatedReportStatusUpdate(ConsolidatedReportStatus.SecondaryReportsCompleted, 0, 0, null, ReportFormat.HTML);
        }

        /// <summary>
        /// Returns null when the collection has no result at that index.
        /// </summary>
        private CombinedInspectionResult TryGetCachedResult(int index)
        {
            CombinedInspectionResult result = null;
            _results.TryGet(index, out result);
            return result;
        }

        /// <summary>
        /// Queues one thread pool job per entry and blocks until a shared counter shows that all
        /// have finished. An empty list queues nothing and returns at once, and the finally block
        /// still runs.
        /// </summary>
        private void CreateDetailReports(List<SingleFiberInfo> reports, bool notifyThreadComplete)
        {
            // Kick off all jobs with a reporting
            // thread and write to the primary cache directory.
            try
            {
                int curCount = 0;
                // Assumption all assets are from one report file
                if (reports.Count > 0)
                {
                    // HTML pages count two steps each; other formats count 2 or 3 per page plus
                    // one. Progress starts at the page count, so with 4 HTML pages the total is 8
                    // and the jobs report 4, 5, 6 and 7 in the order they finish.
                    int sharedLoad = MergePDFs ? 2 : 3;
                    int totalCount = (reports[0].Format == ReportFormat.HTML) ? (reports.Count * 2) : (reports.Count * sharedLoad) + 1;
                    int countOffset = (reports[0].Format == ReportFormat.HTML) ? reports.Count : reports.Count;

                    // Signalled by whichever job brings rptCount up to the list length.
                    ManualResetEvent reportsDone = new ManualResetEvent(false);
                    int rptCount = 0;

                    foreach (SingleFiberInfo reportInfo in reports)
                    {
                        ThreadPool.QueueUserWorkItem(
                            
                            (o) =>
                            {
                                try
                                {
                                    // Each job builds its own generator, so generator state is not
                                    // shared across threads.
                                    SingleFiberInfo info = o as SingleFiberInfo;
                                    SingleFiberXMLGenerator itemXmlGenerator = new SingleFiberXMLGenerator(UserInfo, info.Format);
                                    itemXmlGenerator.ReportManager = this;

                                    CombinedInspectionResult cachedResult = TryGetCachedResult(info.CacheIndex);

                                    if(cachedResult != null)
                                    {
                                        // Connector JSON is filled in only when the result has
                                        // none and the list reaches the index: CacheIndex 3 needs
                                        // at least four strings.
                                        if(!cachedResult.AuxInfoPersistent.HasProperty("JSONData"))
                                        {
                                            if(ConnectorItemJsonStrings.Count > info.CacheIndex)
                                            {
                                                cachedResult.AuxInfoPersistent.Set("JSONData", ConnectorItemJsonStrings[info.CacheIndex]);
                                            }
                                        }
                                    }

                                    // Create the detail HTML
                                    if (cachedResult != null)
                                    {
                                        XSLTReportGenerator singleReportGenerator = new XSLTReportGenerator();
                                        itemXmlGenerator.FiberName = info.FiberName;
                                        // The template is resolved again for each job. Only HTML
                                        // is written here, whatever Format says, since SaveHtml
                                        // replaces the extension.
                                        using (Stream memStream = singleReportGenerator.CreateXSLTReport(cachedResult, itemXmlGenerator, GetSingleFiberTemplate(), Path.GetFileName(info.File), info.SaveSupportFiles, info.Folder))
                                        {
                                            SaveHtml(info.File, info.Format, memStream);
                                        }
                                        // Clears the collection's current item after each page is
                                        // written.
                                        _results.ClearCurrentItemResult();
                                    }
                                    // Forces a garbage collection and pumps the Windows message
                                    // queue after every page.
                                    GC.Collect();
                                    System.Windows.Forms.Application.DoEvents();
                                    // If consolidated, update and provide update to UI.
                                    if (ReportLayout == ReportLayout.Consolidated)
                                    {
                                        // Interlocked.Increment returns the new count, so
                                        // subtracting one puts the first finished page at the
                                        // offset. Progress goes out only for the Consolidated
                                        // layout.
                                        RaiseConsolidatedReportStatusUpdate(ConsolidatedReportStatus.SecondaryReportsGenerating, (countOffset + Interlocked.Increment(ref curCount) - 1), totalCount, info.File, ReportFormat.HTML);
                                    }
                                }
                                finally
                                {
                                    // Runs even when a job throws, so the count still reaches the
                                    // list length.
                                    Interlocked.Increment(ref rptCount);
                                    if (rptCount == reports.Count)
                                    {
                                        reportsDone.Set();
                                    }
                                }
                            },
                            reportInfo);
                    }
                    // The caller stays blocked here until the last job has signalled.
                    reportsDone.WaitOne();
                }
            }
            catch (Exception ex)
            {
                // An exception on the calling thread's side is wrapped in a ThreadException and
                // thrown on the dispatcher thread instead of reaching the caller.
                _threadMarshaller.DispatcherBeginInvoke((Action)(() =>
                {
                    throw new ThreadException(ex);
                }));
            }
            finally
            {
                // Only a background run releases waiters, letting a pending cache clear or Dispose
                // continue.
                if (notifyThreadComplete)
                {
                    backgroundThreadComplete.Set();
                    backGroundThreadRunning = false;
                }
            }
        }

        /// <summary>
        /// Builds source XML for the current result, transforms it with the given XSLT, writes the
        /// output to fileFullPath as indented text, then stamps an MD5 hash.
        /// </summary>
        private void CreateBTAlmeTraXML(string fileFullPath, string xsltTemplate)
        {
            BTAlmeTraXMLGenerator fiberNGenerator =
                new BTAlmeTraXMLGenerator(UserInfo, ReportFormat.HTML);

            fiberNGenerator.SelectedMicroscope = this.SelectedMicroscope;
            fiberNGenerator.UserInfo = this.UserInfo;
            XslCompiledTransform xslt = new XslCompiledTransform();
            xslt.Load(xsltTemplate);


            using (Stream memStream = fiberNGenerator.CreateXMLReportSource(this.CombinedInspectionResult, fileFullPath, false, String.Empty))
            {
                // The generator's stream is rewound before it is read as an XPath document.
                memStream.Seek(0, SeekOrigin.Begin);
                XPathDocument navDoc = new XPathDocument(memStream);
                // Set the writer.
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = false;
                settings.Indent = true;
                settings.Encoding = System.Text.Encoding.UTF8;
                // Fragment conformance lets the writer accept output that is not a single-rooted
                // document; the declaration is written by hand below.
                settings.ConformanceLevel = ConformanceLevel.Fragment;
                // The writers are closed before the hash is stamped, so the hash step sees the
                // complete file.
                using (StreamWriter fileStreamWriter = File.CreateText(fileFullPath))
                {
                    using (XmlWriter xmlwriter = XmlWriter.Create(fileStreamWriter, settings))
                    {
                        xmlwriter.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");
                        xslt.Transform(navDoc, xmlwriter);
                    }
                }

                //Stamp with hash at end of file to mark complete.
                fiberNGenerator.StampMD5Hash(fileFullPath);
            }

            // Subscribers receive the XML file path tagged with ReportFormat.HTML.
            if (WriteToDiskCompleted != null)
            {
                WriteToDiskCompleted(this, new WriteToDiskCompletedEventArgs(fileFullPath, ReportFormat.HTML));
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Waits for background detail work when the flag is set, then deletes only the top-level
        /// files of the temp cache folder and ignores any that cannot be deleted. Subfolders and
        /// the InspectionResults cache directory are left in place.
        /// </summary>
        public void Dispose()
        {
            string cachePath = Path.Combine(Path.GetTempPath(), ReportCache);

            if (backGroundThreadRunning)
            {
                backgroundThreadComplete.WaitOne();
            }

            if (Directory.Exists(cachePath))
            {
                foreach (string file in Directory.GetFiles(cachePath))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    { }
                }
            }
        }
        #endregion
    }
}
