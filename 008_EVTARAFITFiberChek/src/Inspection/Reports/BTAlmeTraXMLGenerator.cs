using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Inspection.Reports
{
	/// <summary>
	/// Writes the XML source of the BT edition's AlmeTra (OpenReach) XML report, and stamps the written report
	/// with its MD5 hash to mark it complete.
	/// </summary>
	public class BTAlmeTraXMLGenerator : BaseXMLGenerator
	{
		public BTAlmeTraXMLGenerator(IUserInfo userInfo, ReportFormat format) : base(userInfo, format)
		{
		}

		/// <summary>
		/// The microscope the result was taken with.
		/// </summary>
		public MicroscopeBase SelectedMicroscope { get; set; }

		protected override void WriteReportData(XmlTextWriter xmlWriter, CombinedInspectionResult result, string reportName, bool saveSupportFiles, string reportFolder)
		{
			xmlWriter.WriteElementString("FiberName", result.FiberName);
			if (UserInfo != null)
			{
				xmlWriter.WriteElementString("FiberID", UserInfo.FiberID.ToString());
			}
			if (SelectedMicroscope != null)
			{
				xmlWriter.WriteElementString("Microscope", SelectedMicroscope.ToString());
			}
		}

		/// <summary>
		/// Appends the MD5 hash of the file's content to the file as its last line.
		/// </summary>
		public void StampMD5Hash(string filePath)
		{
			string hash;
			using (MD5 md5 = MD5.Create())
			using (FileStream stream = File.OpenRead(filePath))
			{
				hash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
			}
			File.AppendAllText(filePath, Environment.NewLine + "<!--" + hash + "-->");
		}
	}
}
