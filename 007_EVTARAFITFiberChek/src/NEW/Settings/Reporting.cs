/*
 * Holds the report options as one branch of the settings tree, as twelve typed leaves. They cover
 * layout, format, what to display after archiving, method, output folder and a set of on/off
 * flags. The constructor gives each leaf its name, the shared leaf_PropertyChanged handler and a
 * default written as text. It then registers the leaf in both _properties and _children under that
 * same name, so a lookup by key and a walk over the property list reach the same object. Each
 * public property reads or writes its leaf's Value, and the copy, clone and New members keep
 * operations on this branch typed as Reporting.
 */
using System;
using System.Xml.Linq;
using EVTARA.FIT.FiberChek.Microscopes;
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public class Reporting : TreeSettingsNode, IReporting
    {
        /// <summary>
        /// The leaf name and its key in _children are the same string for every leaf here, so
        /// renaming a setting means changing both literals together.
        /// </summary>
        private TreeSettingsLeaf<ReportLayout> _layout;
        private TreeSettingsLeaf<ReportFormat> _format;
        private TreeSettingsLeaf<ReportDisplay> _displayAfterArchive;
        private TreeSettingsLeaf<ReportingMethod> _method;
        private TreeSettingsLeaf<string> _folder;
        private TreeSettingsLeaf<bool> _saveSupportFiles;
        private TreeSettingsLeaf<bool> _enableScratchView;
        private TreeSettingsLeaf<bool> _linkOPMWithReport;
        private TreeSettingsLeaf<bool> _passwordProtectPDF;
        private TreeSettingsLeaf<bool> _autoIncrementFiberID;
        private TreeSettingsLeaf<bool> _generateDetailedReports;
        private TreeSettingsLeaf<bool> _mergeDetailsToOneDoc;

        public Reporting(TreeSettingsNode parent, string name)
            : base(parent, name)
        {
            // Enum defaults such as Standard, HTML, FCPro and Manual are passed as strings rather
            // than enum values; they hold until XML or a setter changes them.
            _layout = new TreeSettingsLeaf<ReportLayout>("Layout", leaf_PropertyChanged, "Standard");
            _properties.Add(_layout);
            _children.Add("Layout", _layout);
            _format = new TreeSettingsLeaf<ReportFormat>("Format", leaf_PropertyChanged, "HTML");
            _properties.Add(_format);
            _children.Add("Format", _format);
            _displayAfterArchive = new TreeSettingsLeaf<ReportDisplay>("DisplayAfterArchive", leaf_PropertyChanged, "FCPro");
            _properties.Add(_displayAfterArchive);
            _children.Add("DisplayAfterArchive", _displayAfterArchive);
            _method = new TreeSettingsLeaf<ReportingMethod>("Method", leaf_PropertyChanged, "Manual");
            _properties.Add(_method);
            _children.Add("Method", _method);
            // Folder is the only leaf here created without a default argument, so its starting
            // value comes from the leaf itself rather than from this constructor.
            _folder = new TreeSettingsLeaf<string>("Folder", leaf_PropertyChanged);
            _properties.Add(_folder);
            _children.Add("Folder", _folder);
            // Of the seven flags, SaveSupportFiles, EnableScratchView, LinkOPMWithReport and
            // PasswordProtectPDF start as False, while AutoIncrementFiberID,
            // GenerateDetailedReports and MergeDetailsToOneDoc start as True.
            _saveSupportFiles = new TreeSettingsLeaf<bool>("SaveSupportFiles", leaf_PropertyChanged, "False");
            _properties.Add(_saveSupportFiles);
            _children.Add("SaveSupportFiles", _saveSupportFiles);
            _enableScratchView = new TreeSettingsLeaf<bool>("EnableScratchView", leaf_PropertyChanged, "False");
            _properties.Add(_enableScratchView);
            _children.Add("EnableScratchView", _enableScratchView);
            _linkOPMWithReport = new TreeSettingsLeaf<bool>("LinkOPMWithReport", leaf_PropertyChanged, "False");
            _properties.Add(_linkOPMWithReport);
            _children.Add("LinkOPMWithReport", _linkOPMWithReport);
            _passwordProtectPDF = new TreeSettingsLeaf<bool>("PasswordProtectPDF", leaf_PropertyChanged, "False");
            _properties.Add(_passwordProtectPDF);
            _children.Add("PasswordProtectPDF", _passwordProtectPDF);
            _autoIncrementFiberID = new TreeSettingsLeaf<bool>("AutoIncrementFiberID", leaf_PropertyChanged, "True");
            _properties.Add(_autoIncrementFiberID);
            _children.Add("AutoIncrementFiberID", _autoIncrementFiberID);
            _generateDetailedReports = new TreeSettingsLeaf<bool>("GenerateDetailedReports", leaf_PropertyChanged, "True");
            _properties.Add(_generateDetailedReports);
            _children.Add("GenerateDetailedReports", _generateDetailedReports);
            _mergeDetailsToOneDoc = new TreeSettingsLeaf<bool>("MergeDetailsToOneDoc", leaf_PropertyChanged, "True");
            _properties.Add(_mergeDetailsToOneDoc);
            _children.Add("MergeDetailsToOneDoc", _mergeDetailsToOneDoc);
            XSourceName = "Reporting";
        }

        /// <summary>
        /// Chains to the other constructor first, so every leaf exists with its default before
        /// FromXElement applies the element's values.
        /// </summary>
        public Reporting(XElement xelement, TreeSettingsNode parent, string name)
            : this(parent, name)
        {
            FromXElement(xelement);
        }

        #region IReporting Members

        public ReportLayout Layout
        {
            get { return _layout.Value; }
            set { _layout.Value = value; }
        }

        public ReportFormat Format
        {
            get { return _format.Value; }
            set { _format.Value = value; }
        }

        public ReportDisplay DisplayAfterArchive
        {
            get { return _displayAfterArchive.Value; }
            set { _displayAfterArchive.Value = value; }
        }

        public ReportingMethod Method
        {
            get { return _method.Value; }
            set { _method.Value = value; }
        }

        public String Folder
        {
            get { return _folder.Value; }
            set { _folder.Value = value; }
        }

        public bool SaveSupportFiles
        {
            get { return _saveSupportFiles.Value; }
            set { _saveSupportFiles.Value = value; }
        }

        public bool EnableScratchView
        {
            get { return _enableScratchView.Value; }
            set { _enableScratchView.Value = value; }
        }

        public bool LinkOPMWithReport
        {
            get { return _linkOPMWithReport.Value; }
            set { _linkOPMWithReport.Value = value; }
        }

        public bool PasswordProtectPDF
        {
            get { return _passwordProtectPDF.Value; }
            set { _passwordProtectPDF.Value = value; }
        }

        public bool AutoIncrementFiberID
        {
            get { return _autoIncrementFiberID.Value; }
            set { _autoIncrementFiberID.Value = value; }
        }

        public bool GenerateDetailedReports
        {
            get { return _generateDetailedReports.Value; }
            set { _generateDetailedReports.Value = value; }
        }

        public bool MergeDetailsToOneDoc
        {
            get { return _mergeDetailsToOneDoc.Value; }
            set { _mergeDetailsToOneDoc.Value = value; }
        }

        #endregion

        /// <summary>
        /// Accepts only another Reporting, so the source has the same leaves; the base CopyFrom
        /// does the work.
        /// </summary>
        public void CopyBranchFrom(Reporting other)
        {
            CopyFrom(other);
        }

        /// <summary>
        /// Hides the base CloneBranch to return the clone typed as Reporting; the cast throws
        /// InvalidCastException if Clone yields any other type.
        /// </summary>
        public new Reporting CloneBranch()
        {
            return (Reporting)Clone();
        }

        /// <summary>
        /// Unlike the root types, this passes the given parent and name through, so the new node is
        /// built the same way as this one.
        /// </summary>
        protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
        {
            return new Reporting(parent, name);
        }
    }
}
