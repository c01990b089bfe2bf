using System.IO;

namespace EVTARA.FIT.FiberChek.Reports
{
	public class OpmReportGenerator
	{
		/// <summary>
		/// This is required by the xslt data to get to the xsl
		/// </summary>
		public string XsltTemplatePath { get; set; }

		public void GenerateHtml(Stream output, IOpmReportInfo info)
		{
			OpmReportXmlGenerator generator = new OpmReportXmlGenerator();
			using(var xmlStream = generator.GenerateXml(info))
			{
				using(var outputStream = ReportUtils.TransformToHtml(xmlStream, XsltTemplatePath))
				{
					// The mark goes out before any HTML, so it must stay ahead of the copy below
					// for readers to decode the file as UTF-8.
					output.WriteByte(0xEF); //UTF8 BOM-LOWER ASCII
					output.WriteByte(0xBB);
					output.WriteByte(0xBF);
					outputStream.WriteTo(output);
				}
			}
		}    

		/// <summary>
		/// Overwrites any existing file, and closes it even when generation throws.
		/// </summary>
		public void GenerateHtml(string outputFile, IOpmReportInfo info)
		{
			using(var stream = File.Create(outputFile))
			{
				GenerateHtml(stream, info);
			}
		}


		public void GeneratePDF(string outputFile, IOpmReportInfo info)
		{
		}
	}
}
