/*
 * Standard MIME type strings for describing request and response content.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public static class MimeTypes
    {
        public const string Text = "text/plain";
        public const string Html = "text/html";
        public const string Pdf = "application/pdf";
        public const string Json = "application/json";
        public const string Multipart = "multipart/form-data";
        /// <summary>
        /// The generic binary type, for content that matches no more specific type.
        /// </summary>
        public const string Binary = "application/octet-stream";
        public const string Png = "image/png";
        public const string Csv = "text/csv";
        /// <summary>
        /// XML uses the text/xml form here, not application/xml.
        /// </summary>
        public const string Xml = "text/xml";
    }
}
