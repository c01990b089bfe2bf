namespace EVTARA.FIT.FiberChek
{
	/// <summary>
	/// Implemented by a class that creates and modifies PDF reports.
	/// </summary>
	public interface IPDFEngine
	{
		/// <summary>
		/// Converts an HTML file into a PDF file
		/// </summary>
		void HtmlToPdf(string htmlFilePath, string pdfFilePath);

		/// <summary>
		/// Attaches data to an existing PDF file under the given key
		/// </summary>
		void AddPdfAttachment(string pdfFilePath, string key, byte[] attachment);

		/// <summary>
		/// Protects an existing PDF file with a password
		/// </summary>
		void AddPdfPassword(string pdfFilePath, string password);
	}
}
