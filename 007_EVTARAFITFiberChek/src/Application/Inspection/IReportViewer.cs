namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    /// <summary>
    /// Interface for object that can show an HTML live report
    /// </summary>
    public interface IReportViewer
    {
        /// <summary>
        /// Opens a viewer showing the report specified by the file path
        /// </summary>
        void Show(string filePath);

        /// <summary>
        /// Opens a viewer showing the provided html
        /// </summary>
        void ShowHTML(string html);
    }
}
