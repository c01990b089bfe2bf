/*
 * Holds file dialog filter strings, each a description and a wildcard pattern separated by a pipe,
 * with some joined into longer filter lists.
 */
namespace EVTARA.FIT.FiberChek.Application
{
    public static class FileDialogFilters
    {
        public const string PNGFiles = "Portable Network Graphic Files (*.png)|*.png";

        public const string JPGFiles = "JPEG Files (*.jpg)|*.jpg";

        public const string BitmapFiles = "Bitmap Files (*.bmp)|*.bmp";

        /// <summary>
        /// Joining three pairs with pipes gives three separate choices in the filter list, one per
        /// image type.
        /// </summary>
        public const string ImageFiles = PNGFiles + "|" + JPGFiles + "|" + BitmapFiles;

        /// <summary>
        /// A single entry whose pattern uses semicolons, so one choice matches all five extensions
        /// at once.
        /// </summary>
        public const string Images = "Images (*.png, *.jpg, *.jpeg, *.bmp, *.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif";

        public const string HTMLFiles = "Html Files (*.htm, *.html)|*.htm;*.html";

        public const string PDFFiles = "PDF Files (*.pdf)|*.pdf";

        public const string ReportFiles = HTMLFiles + "|" + PDFFiles;

        public const string Reports = "Reports (*.htm, *.html, *.pdf)|*.html;*.htm;*.pdf";

        public const string OPMRecorts = "OPM Records (*.opm)|*.opm";

        public const string AllFiles = "All Files (*.*)|*.*";

        /// <summary>
        /// Yields four choices, with Reports first, so it is the one selected unless the dialog's
        /// FilterIndex is changed.
        /// </summary>
        public const string AllFilters = Reports + "|" + Images + "|" + OPMRecorts + "|" + AllFiles;

        public const string FCProImages = "FCProImage Files (*.fcpi)|*.fcpi";

        public const string CIRFiles = "CombinedInspectionResult Files (*.fcir)|*.fcir";

        public const string XmlFiles = "Xml Files (*.xml)|*.xml";

        public const string Profiles = "Inspection Profile Files (*.pro)|*.pro";

        public const string ZipFiles = "Zip Files (*.zip)|*.zip";
    }
}
