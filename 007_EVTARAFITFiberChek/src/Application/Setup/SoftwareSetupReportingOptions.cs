/*
 * Passes everything through to another IReporting. Every property reads and writes the inner
 * object, and Clone and CopyFrom go to it as a settings node. The inner object's PropertyChanged
 * and SettingChanged are raised again with this wrapper as sender, so listeners see the wrapper.
 * After Dispose the notifications stop, while property access still reaches the inner object.
 */
using System;
using System.ComponentModel;
using EVTARA.FIT.FiberChek.NEW.Settings;
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    /// <summary>
    /// The reporting options the pages of an open software setup share: it reads and writes the setup's copy of the
    /// reporting settings, and passes on its notifications until the setup is closed (disposed).
    /// </summary>
    public class SoftwareSetupReportingOptions : IReporting, ITreeSettingsNode, IDisposable
    {
        /// <summary>
        /// It must also be an ITreeSettingsNode; Clone and CopyFrom cast it and throw
        /// InvalidCastException otherwise.
        /// </summary>
        private IReporting _inner;

        public SoftwareSetupReportingOptions(IReporting inner)
        {
            _inner = inner;
            // These subscriptions keep the wrapper reachable from the inner object until Dispose
            // removes them.
            _inner.PropertyChanged += inner_PropertyChanged;
            _inner.SettingChanged += inner_SettingChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event SettingChangedEventHandler SettingChanged;

        public ReportLayout Layout { get { return _inner.Layout; } set { _inner.Layout = value; } }
        public ReportFormat Format { get { return _inner.Format; } set { _inner.Format = value; } }
        public ReportDisplay DisplayAfterArchive { get { return _inner.DisplayAfterArchive; } set { _inner.DisplayAfterArchive = value; } }
        public ReportingMethod Method { get { return _inner.Method; } set { _inner.Method = value; } }
        public string Folder { get { return _inner.Folder; } set { _inner.Folder = value; } }
        public bool SaveSupportFiles { get { return _inner.SaveSupportFiles; } set { _inner.SaveSupportFiles = value; } }
        public bool EnableScratchView { get { return _inner.EnableScratchView; } set { _inner.EnableScratchView = value; } }
        public bool LinkOPMWithReport { get { return _inner.LinkOPMWithReport; } set { _inner.LinkOPMWithReport = value; } }
        public bool PasswordProtectPDF { get { return _inner.PasswordProtectPDF; } set { _inner.PasswordProtectPDF = value; } }
        public bool AutoIncrementFiberID { get { return _inner.AutoIncrementFiberID; } set { _inner.AutoIncrementFiberID = value; } }
        public bool GenerateDetailedReports { get { return _inner.GenerateDetailedReports; } set { _inner.GenerateDetailedReports = value; } }
        public bool MergeDetailsToOneDoc { get { return _inner.MergeDetailsToOneDoc; } set { _inner.MergeDetailsToOneDoc = value; } }

        public ITreeSettingsNode Clone()
        {
            // This returns whatever the inner node's Clone gives, so the copy is not wrapped in a
            // SoftwareSetupReportingOptions.
            return ((ITreeSettingsNode)_inner).Clone();
        }

        public void CopyFrom(ITreeSettingsNode other)
        {
            ((ITreeSettingsNode)_inner).CopyFrom(other);
        }

        public void Dispose()
        {
            // Removing handlers that are already gone is a no-op, so a second Dispose is harmless.
            _inner.PropertyChanged -= inner_PropertyChanged;
            _inner.SettingChanged -= inner_SettingChanged;
        }

        private void inner_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The arguments are passed on unchanged; only the sender becomes this wrapper.
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        private void inner_SettingChanged(ITreeSettingsNode sender, string pathToLeaf)
        {
            // The path to the changed leaf is passed on unchanged, with this wrapper as the
            // sending node.
            if (SettingChanged != null)
                SettingChanged(this, pathToLeaf);
        }
    }
}
