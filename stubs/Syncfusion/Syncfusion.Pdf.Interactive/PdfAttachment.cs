// Stand-in for Syncfusion.Pdf (paid): only the members the project calls, reading PDF attachments through PdfPig.
namespace Syncfusion.Pdf.Interactive
{
    /// <summary>
    /// A file attached to a PDF document.
    /// </summary>
    public class PdfAttachment
    {
        public PdfAttachment(string fileName, byte[] data)
        {
            FileName = fileName;
            Data = data;
        }

        public string FileName { get; private set; }

        public byte[] Data { get; private set; }
    }
}
