/*
 * Provides one shared PDF engine whose operations do no PDF work: HTML conversion throws, while
 * attachments and passwords are only logged as warnings.
 */
using System;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek
{
    public class PDFEngine : IPDFEngine
    {
        /// <summary>
        /// The only instance, since the constructor is private.
        /// </summary>
        public static readonly IPDFEngine Current = new PDFEngine();

        private static ILogger Logger = LoggingService.GetLogger("PDFEngine");
        private static IThreadMarshaller ThreadMarshaller = ThreadMarshallerService.GetThreadMarshaller();

        private PDFEngine()
        {

        }

        public void HtmlToPdf(string htmlFilePath, string pdfFilePath)
        {
            throw new NotSupportedException("Converting an HTML file to a PDF document is not supported.");
        }

        /// <summary>
        /// Returns normally after the warning, so the file is left as it was and the caller sees no
        /// error.
        /// </summary>
        public void AddPdfAttachment(string pdfFilePath, string key, byte[] attachment)
        {
            Logger.Warn("Adding an attachment to a PDF document is not yet supported.");
        }

        /// <summary>
        /// Same as AddPdfAttachment: only a warning, no exception.
        /// </summary>
        public void AddPdfPassword(string pdfFilePath, string password)
        {
            Logger.Warn("Password protecting a PDF document is not yet supported.");
        }
    }
}
