/*
 * Lets the microscope view's workflow run in one of two modes and exposes the endface view that
 * suits the current one. The constructor passes the base reporting engine's consolidated-report
 * progress on as ReportProgressUpdated, with this workflow as sender. It also makes Mode follow
 * the settings' CaptureButtonBehavior, and sets Mode once at start. The NotifyPropertyChanged
 * override turns base changes into derived ones: a new captured image rebuilds the frozen view,
 * and a change of IsFrozen or InspectionDocumentModel re-announces EndfaceDocumentModel and
 * CurrentResult.
 */
using System;
using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Microscopes;
using Unity;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    /// <summary>
    /// The microscope view's workflow: the test workflow in Test mode (test, view the result, save the report), or
    /// in Freeze mode (freeze and save images), as the microscope settings' capture button behavior says.
    /// </summary>
    public class QuickTestWorkflow : TestWorkflow, IQuickTestWorkflow
    {
        private QuickTestMode _mode;
        private IEndfaceDocumentModel _frozenDocModel;

        public QuickTestWorkflow(IUnityContainer container, IMPCSelector mpcSelector, IUserInfoStore userInfoStore,
            INotificationService noteSvc, IMessageBoxService msgBoxSvc)
            : base(container, mpcSelector, userInfoStore, noteSvc, msgBoxSvc)
        {
            _reportingEngine.ConsolidatedReportProgressUpdated += (s, e) =>
            {
                // The handler is copied to a local so that an unsubscribe between the null check
                // and the call cannot leave a null delegate.
                var handler = ReportProgressUpdated;
                if (handler != null)
                {
                    handler(this, e);
                }
            };
            _microscopeSettings.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "CaptureButtonBehavior")
                {
                    UpdateMode();
                }
            };
            // Takes Mode from the settings as they are at construction; the setter raises Mode
            // only if this differs from the field's initial value.
            UpdateMode();
        }

        private void UpdateMode()
        {
            // Only FreezeImageOnly selects Freeze; every other button behavior selects Test.
            Mode = (_microscopeSettings.CaptureButtonBehavior == MicroscopeBase.ButtonBehavior.FreezeImageOnly) ? QuickTestMode.Freeze : QuickTestMode.Test;
        }

        public QuickTestMode Mode
        {
            get { return _mode; }
            set
            {
                if (_mode != value)
                {
                    _mode = value;
                    NotifyPropertyChanged("Mode");
                }
            }
        }

        /// <summary>
        /// The frozen image's view in Freeze mode, the inspection's view in Test mode.
        /// </summary>
        public IEndfaceDocumentModel EndfaceDocumentModel
        {
            // When not frozen, a document model that is not an IEndfaceDocumentModel yields null.
            get { return IsFrozen ? _frozenDocModel : InspectionDocumentModel as IEndfaceDocumentModel; }
        }

        public IEndfaceMeasurement CurrentResult
        {
            get { return EndfaceDocumentModel != null ? EndfaceDocumentModel.Source : null; }
        }

        public event EventHandler<ConsolidatedReportEventArgs> ReportProgressUpdated;

        protected override void NotifyPropertyChanged(string propertyName)
        {
            base.NotifyPropertyChanged(propertyName);
            switch (propertyName)
            {
                case "LastCapturedImage":
                    // A new view is built in the default state for each captured image; no image
                    // leaves no frozen view.
                    _frozenDocModel = LastCapturedImage != null ? new EndfaceDocumentModel(new FiberImage(LastCapturedImage), DocumentModelState.Default) : null;
                    break;
                case "IsFrozen":
                case "InspectionDocumentModel":
                    // Calls the base directly so that these derived names do not come back into
                    // this switch.
                    base.NotifyPropertyChanged("EndfaceDocumentModel");
                    base.NotifyPropertyChanged("CurrentResult");
                    break;
            }
        }
    }
}
