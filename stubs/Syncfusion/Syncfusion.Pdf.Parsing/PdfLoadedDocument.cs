// Stand-in for Syncfusion.Pdf (paid): only the members the project calls, reading PDF attachments through PdfPig.
namespace Syncfusion.Pdf.Parsing
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Syncfusion.Pdf.Interactive;
    using UglyToad.PdfPig;
    using UglyToad.PdfPig.Content;

    /// <summary>
    /// A PDF document read from a stream; PdfPig reads its embedded files.
    /// </summary>
    public class PdfLoadedDocument
    {
        public PdfLoadedDocument(Stream stream)
        {
            using (PdfDocument document = PdfDocument.Open(stream))
            {
                IReadOnlyList<EmbeddedFile> files;
                if (document.Advanced.TryGetEmbeddedFiles(out files))
                {
                    Attachments = files.Select(f => new PdfAttachment(f.FileSpecification, f.Bytes.ToArray())).ToList();
                }
            }
        }

        /// <summary>
        /// The files attached to the document, or null when it has none.
        /// </summary>
        public IList<PdfAttachment> Attachments { get; private set; }
    }
}
