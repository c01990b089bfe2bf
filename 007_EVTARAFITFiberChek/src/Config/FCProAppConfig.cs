/*
 * Represents the application configuration as the root of a settings tree, with an OPM branch
 * registered as both a property and a child, and keeps one shared Instance. The static constructor
 * builds that instance and, when ConfigSettings.xml exists, loads it over the defaults. The file
 * is looked for in FCProEnvironment.InstallDirectory when that is set, otherwise by its bare name
 * relative to the current directory. Any exception in that step is written to the console and
 * swallowed, so the type still initializes, and Instance stays null only if constructing it threw.
 */
using EVTARA.FIT.FiberChek.NEW.Settings;
using System;
using System.IO;
using System.Xml.Linq;
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.Config
{
    public class FCProAppConfig : TreeSettingsNode,  IFCProAppConfig
    {
        private OPM _oPM;

        public static readonly FCProAppConfig Instance;

        public FCProAppConfig()
            : base(null, "FCProAppConfig")
        {
            _oPM = new OPM(this, "OPM");
            _properties.Add(_oPM);
            _children.Add("OPM", _oPM);
            XSourceName = "FCProAppConfig";
        }

        public FCProAppConfig(string sourceFilePath) : this()
        {
            FromXElement(XDocument.Load(sourceFilePath).Root);
        }

        public FCProAppConfig(XElement xelement) : this()
        {
            FromXElement(xelement);
        }

		#region IFCProAppConfig Members
		public IOPM OPM { get { return _oPM; } }
		#endregion

		public void CopyBranchFrom(FCProAppConfig other)
		{
			CopyFrom(other);
		}

		public new FCProAppConfig CloneBranch()
		{
			return (FCProAppConfig)Clone();
		}

		/// <summary>
		/// Parent and name are ignored, because the root always has no parent and the name
		/// FCProAppConfig.
		/// </summary>
		protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
		{
			return new FCProAppConfig();
		}

        #region Constructors
        static FCProAppConfig()
        {
            try
            {
                Instance = new FCProAppConfig();
			            
                string settingsFile = "ConfigSettings.xml";
                if (!string.IsNullOrEmpty(FCProEnvironment.InstallDirectory))
                {
                    settingsFile = Path.Combine(FCProEnvironment.InstallDirectory, "ConfigSettings.xml");
                }
                if (File.Exists(settingsFile))
                {
                    var doc = XDocument.Load(settingsFile);
                    Instance.FromXElement(doc.Root);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
        #endregion
    }
}
