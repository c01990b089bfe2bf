using System.IO;

using EVTARA.FIT.FiberChek.Inspection.Reports;

namespace EVTARA.FIT.FiberChek.Inspection.Reports
{
	/// <summary>
	/// XLST report generator.
	/// </summary>
	public class XSLTReportGenerator
	{
		/// <summary>
		/// Creates a XSLT report by using a combined result and a BaseXMLGenerator class.
		/// </summary>
		/// <param name="result">Inspection result to report.</param>
		/// <param name="xmlGenerator">XML generator instance to use.</param>
		/// <param name="xsltTemplate">XSLT template file path.</param>
		/// <param name="reportName">Name of XML report generated.</param>
		/// <param name="saveSupportFiles">Save supporting files.</param>
		/// <param name="reportFolder">Folder to save report in.</param>
		public Stream CreateXSLTReport(
			CombinedInspectionResult result,
			BaseXMLGenerator xmlGenerator,
			string xsltTemplate,
			string reportName,
			bool saveSupportFiles,
			string reportFolder)
		{
			using (Stream r = xmlGenerator.CreateXMLReportSource(result, reportName, saveSupportFiles, reportFolder))
			{
				return this.CreateXSLTReport(r, xsltTemplate);
			}
		}
		/// <summary>
		/// Create a XSLT report from provided streamed xml data.
		/// </summary>
		/// <param name="xmlData">Xml data to create report with.</param>
		/// <param name="xsltTemplate">XSLT template file path.</param>		
		public Stream CreateXSLTReport(Stream xmlData, string xsltTemplate)
		{
			System.Xml.Xsl.XslCompiledTransform transform = new System.Xml.Xsl.XslCompiledTransform();
			transform.Load(xsltTemplate);
			xmlData.Seek(0, 0); // SeekOrigin.Begin = 0
			System.Xml.XmlReaderSettings readerSettings = new System.Xml.XmlReaderSettings();
			readerSettings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
			readerSettings.XmlResolver = null;
			System.Xml.XPath.XPathDocument data = new System.Xml.XPath.XPathDocument(System.Xml.XmlReader.Create(xmlData, readerSettings));
			System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
			settings.OmitXmlDeclaration = false;
			settings.Indent = true;
			settings.Encoding = System.Text.Encoding.UTF8;
			settings.ConformanceLevel = System.Xml.ConformanceLevel.Fragment;
			string tempPath = Path.GetTempFileName();
			using (FileStream rs = System.IO.File.Open(tempPath, FileMode.Open, FileAccess.ReadWrite))
			{
				transform.Transform(data, null, rs);			
			}
			return new FileStream(tempPath, FileMode.Open, FileAccess.Read, FileShare.None, 4096, FileOptions.DeleteOnClose);
		}
	}
}
