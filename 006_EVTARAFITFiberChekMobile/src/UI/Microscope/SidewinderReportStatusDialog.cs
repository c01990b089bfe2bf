/*
 * Shows a progress dialog that the user cannot cancel while a quick-test workflow generates its
 * reports, driven entirely by the workflow's ReportProgressUpdated event. The constructor
 * subscribes to the event and OnDestroy unsubscribes. The bar starts indeterminate, switches to a
 * percentage while secondary reports generate, and on completion either enables the OK button or
 * dismisses itself, depending on the auto-close flag. An error status dismisses the dialog at
 * once.
 */
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Widget;
using System;
using Android.Views;

namespace EVTARA.FIT.FiberChek.Mobile.UI.Microscope
{
    public class SidewinderReportStatusDialog : FCMDialog
    {
        private ProgressDialog _dialog;
        private Button _okayBtn;
        private IQuickTestWorkflow _quickTestWorkflow;
        /// <summary>
        /// When true, no OK button is added and the dialog dismisses itself on completion.
        /// </summary>
        private bool _autoClose;
        /// <summary>
        /// Records completion so that OnDialogShown leaves the OK button enabled if completion
        /// arrived before the dialog was shown.
        /// </summary>
        private bool _done;

        public SidewinderReportStatusDialog(IQuickTestWorkflow workflow, bool autoClose) 
        {
            _quickTestWorkflow = workflow;
            _quickTestWorkflow.ReportProgressUpdated += workflow_ReportProgressUpdated;
            _autoClose = autoClose;
        }

        protected override Dialog CreateDialog(Android.OS.Bundle savedInstanceState)
        {
            _dialog = new ProgressDialog(this.Activity);
            _dialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
            _dialog.SetTitle("Generating Report".Localize());
            _dialog.SetCancelable(false);
            _dialog.SetCanceledOnTouchOutside(false);
            // A null format hides the "current/max" count text, so only the percentage remains.
            _dialog.SetProgressNumberFormat(null);
            _dialog.Indeterminate = true;
            if (!_autoClose)
            {
                // The empty handler is enough because an AlertDialog button click closes the
                // dialog by default.
                _dialog.SetButton((int)DialogButtonType.Positive, "OK".Localize(), delegate(object o, DialogClickEventArgs e)
                {
                });
            }
            return _dialog;
        }

        protected override bool ShouldPreventDismissOnBackButton()
        {
            return true;
        }

        public override void OnDestroy()
        {
            _quickTestWorkflow.ReportProgressUpdated -= workflow_ReportProgressUpdated;
            base.OnDestroy();
        }

        protected override void OnDialogShown()
        {
            base.OnDialogShown();
            // The button exists only once the dialog is shown, and is null when auto-close skipped
            // adding it.
            _okayBtn = _dialog.GetButton((int)DialogButtonType.Positive);
            if (_okayBtn != null && !_done)
                _okayBtn.Enabled = false;
        }

        private void workflow_ReportProgressUpdated(object sender, ConsolidatedReportEventArgs e)
        {
            // The event can arrive on a worker thread, so the handler re-posts itself with the
            // same arguments to the UI thread and returns.
            if (!UIApp.IsMainThread())
            {
                UIApp.InvokeOnUIThread(() => workflow_ReportProgressUpdated(sender, e));
                return;
            }

            switch (e.Status)
            {
                case ConsolidatedReportStatus.SecondaryReportsGenerating:
                    _dialog.Indeterminate = false;
                    // For example, 1 of 3 gives 0.333, which rounds to a progress of 33.
                    float complete = ((float)e.CurrentCount) / e.TargetCount;
                    _dialog.Progress = (int)Math.Round(complete * 100);
                    break;

                case ConsolidatedReportStatus.SecondaryReportsCompleted:
                    _done = true;
                    _dialog.Progress = 100;
                    if (_okayBtn != null) _okayBtn.Enabled = true;
                    if (_autoClose) Dismiss();
                    break;

                // Errors close the dialog whether or not auto-close was requested.
                case ConsolidatedReportStatus.Error:
                    Dismiss();
                    break;
            }
        }
    }
}
