/*
 * Keeps the user info and the StrataSync configuration as two XML files in one folder, each read
 * and written whole. The user info is mapped to elements by hand: a Field element per standard
 * field, a CustomField element per custom field, then one FiberID element. The StrataSync
 * configuration goes through XmlSerializer. Each get builds a new object from its file, or returns
 * defaults when the file is absent, and each put overwrites the file. Load and Save share one
 * lock, so calls on the same store object never read and write a file at the same time.
 */
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace EVTARA.FIT.FiberChek.Database
{
	/// <summary>
	/// The store of the user info and of the StrataSync configuration: an XML file each in a folder (the application's
	/// data folder). Each get reads a new copy from the file, each put writes the file.
	/// </summary>
	public class InfoFileStore : IUserInfoStore, IStrataSyncInfoStore
	{
		private const string UserInfoFile = "UserInfo.xml";
		private const string StrataSyncInfoFile = "StrataSyncInfo.xml";

		private readonly object _lock = new object();
		private readonly string _folder;

		public InfoFileStore(string folder)
		{
			_folder = folder;
		}

		public UserInfo GetUserInfo()
		{
			UserInfo userInfo = new UserInfo();
			XElement root = Load(UserInfoFile);
			if (root == null)
			{
				return userInfo;
			}
			foreach (XElement element in root.Elements("Field"))
			{
				// Stored fields are matched by display name, which is the Name that PutUserInfo
				// wrote; an element that names no standard field is skipped.
				InfoField field = userInfo.Fields.FirstOrDefault(f => f.Name == (string)element.Attribute("Name"));
				if (field != null)
				{
					ReadField(field, element);
				}
			}
			foreach (XElement element in root.Elements("CustomField"))
			{
				InfoField field = new InfoField((string)element.Attribute("Name"), null, true);
				ReadField(field, element);
				userInfo.AddCustomField(field);
			}
			// With no FiberID element, the fiber ID keeps its defaults of index 1 and increment 1.
			XElement fiberID = root.Element("FiberID");
			if (fiberID != null)
			{
				userInfo.FiberID.Name = (string)fiberID.Attribute("Name");
				userInfo.FiberID.Index = (int)fiberID.Attribute("Index");
				userInfo.FiberID.Increment = (int)fiberID.Attribute("Increment");
			}
			return userInfo;
		}

		public void PutUserInfo(UserInfo userInfo)
		{
			// Contains compares references, so a field is written as CustomField only when it is
			// the same object the user info holds in its custom list.
			var customFields = userInfo.CustomFields.ToList();
			Save(UserInfoFile, new XElement("UserInfo",
				userInfo.Fields.Select(f => new XElement(customFields.Contains(f) ? "CustomField" : "Field",
					new XAttribute("Name", f.Name ?? string.Empty),
					new XAttribute("Value", f.Value ?? string.Empty),
					new XAttribute("IsActive", f.IsActive),
					new XAttribute("SortIndex", f.SortIndex))),
				new XElement("FiberID",
					new XAttribute("Name", userInfo.FiberID.Name ?? string.Empty),
					new XAttribute("Index", userInfo.FiberID.Index),
					new XAttribute("Increment", userInfo.FiberID.Increment))));
		}

		public StrataSyncInfo GetStrataSyncInfo()
		{
			XElement root = Load(StrataSyncInfoFile);
			if (root == null)
			{
				return new StrataSyncInfo();
			}
			return (StrataSyncInfo)new XmlSerializer(typeof(StrataSyncInfo)).Deserialize(root.CreateReader());
		}

		public void PutStrataSyncInfo(StrataSyncInfo strataSyncInfo)
		{
			XDocument document = new XDocument();
			// The writer is disposed before document.Root is read, because only then is the
			// serialized content complete in the document.
			using (XmlWriter writer = document.CreateWriter())
			{
				new XmlSerializer(typeof(StrataSyncInfo)).Serialize(writer, strataSyncInfo);
			}
			Save(StrataSyncInfoFile, document.Root);
		}

		/// <summary>
		/// Casting an absent attribute to bool or int throws, so an element that lacks one of these
		/// attributes fails the whole read.
		/// </summary>
		private static void ReadField(InfoField field, XElement element)
		{
			field.Value = (string)element.Attribute("Value");
			field.IsActive = (bool)element.Attribute("IsActive");
			field.SortIndex = (int)element.Attribute("SortIndex");
		}

		private XElement Load(string fileName)
		{
			string path = Path.Combine(_folder, fileName);
			lock (_lock)
			{
				return File.Exists(path) ? XDocument.Load(path).Root : null;
			}
		}

		private void Save(string fileName, XElement root)
		{
			lock (_lock)
			{
				Directory.CreateDirectory(_folder);
				root.Save(Path.Combine(_folder, fileName));
			}
		}
	}
}
