/*
 * Android setup screens and progress dialogs: a firmware page that shows the device and latest
 * firmware versions and starts an update, a user-info form whose text fields write into a setup
 * model, a dialog that follows diagnostic report creation, and a dialog that follows a firmware
 * write. Model events can arrive on background threads, so each event handler first re-posts
 * itself to the UI thread before touching views. The firmware page opens the firmware status
 * dialog when the model reports "Status_Started", and from then on both listen to the same
 * UpdateStatus event. Event subscriptions are removed and bindings disposed when the view is
 * destroyed, the dialog dismissed or the fragment destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Mobile.Utils;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Mobile.UI;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using EVTARA.FIT.FiberChek.Diagnostics;
using EVTARA.FIT.DotNetCommons;
using Java.Text;

namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
    /// <summary>
    /// Firmware update page; subclasses can change what the update button does by overriding
    /// OnUpdateFirmwareBtnClick.
    /// </summary>
    public class CommonFirmwareUpdateFragment : SetupFragment
    {
        protected TextView _curFWVerTxtView;
        protected TextView _latestFWVerTxtView;
        protected Button _updateFirmwareBtn;
        protected ProgressDialog _dialog;
        protected CommonFirmwareUpdateModel _model;
        /// <summary>
        /// Every binding made in OnCreateView goes here so OnDestroyView can dispose them all
        /// together.
        /// </summary>
        protected IList<IDisposable> _bindings;

        public CommonFirmwareUpdateFragment(CommonFirmwareUpdateModel model)
            : base(model)
        {
            _model = model;
            _bindings = new List<IDisposable>();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.CommonFirmwareUpdateFragment, container, false);

            _curFWVerTxtView = view.FindViewById<TextView>(Resource.Id.curFWVerTxtView);
            _latestFWVerTxtView = view.FindViewById<TextView>(Resource.Id.latestFWVerTxtView);
            _updateFirmwareBtn = view.FindViewById<Button>(Resource.Id.updateFirmwareBtn);
            _updateFirmwareBtn.Click += new EventHandler(updateFirmwareBtn_Click);

            // With a null model the page still shows its labels and button, but nothing is bound
            // and no status events are received.
            if (_model != null)
            {
                // The marshaller is passed to both property binders so that model changes raised
                // off the UI thread are applied to the text views on the right thread.
                var marshaller = ThreadMarshallerService.GetThreadMarshaller();
                // One-way bindings: model changes update the views, and NAConversion turns a null
                // version into the localized "NA" text.
                _bindings.Add(new PropertyBinder(_model, "DeviceFirmwareVersion", _curFWVerTxtView, "Text"
                    , PropertyBinderMode.OneWay, NAConversion, null, null, marshaller));
                _bindings.Add(new PropertyBinder(_model, "LatestAvailableVersion", _latestFWVerTxtView, "Text"
                    , PropertyBinderMode.OneWay, NAConversion, null, null, marshaller));
                _bindings.Add(new CommandBinding(_model, "UpdateFirmware", _updateFirmwareBtn, false));

                // The same handler is removed in OnDestroyView; removal works with a new delegate
                // because C# delegates compare equal when they have the same target and method.
                _model.UpdateStatus += new Action<string>(model_UpdateStatus);
            }

            view.FindViewById<TextView>(Resource.Id.curFWVerLbl).Text = "Current Version:".Localize();
            view.FindViewById<TextView>(Resource.Id.latFWVerLbl).Text = "Latest Available Version:".Localize();
            _updateFirmwareBtn.Text = "Update Firmware...".Localize();

            return view;
        }

        private void updateFirmwareBtn_Click(object sender, EventArgs e)
        {
            OnUpdateFirmwareBtnClick();
        }

        /// <summary>
        /// Runs the model's UpdateFirmware command directly, so it needs a non-null _model; the
        /// button's Click handler calls it even when no model was given.
        /// </summary>
        protected virtual void OnUpdateFirmwareBtnClick()
        {
            _model.UpdateFirmware.Execute();
        }

        /// <summary>
        /// The status may be raised on a worker thread; in that case the method calls itself again
        /// through the UI thread and returns, so the switch only ever runs on the main thread.
        /// </summary>
        private void model_UpdateStatus(string status)
        {
            if (!UIApp.IsMainThread())
            {
                UIApp.InvokeOnUIThread(() => { model_UpdateStatus(status); });
                return;
            }

            // Only "Status_Started" does anything here: it opens a status dialog that takes over
            // all later status messages. Any other status is ignored by this page.
            switch (status)
            {
                case "Status_Started":
                    var dialog = new FirmwareUpdateStatusDialog(_model);
                    dialog.Show(this);
                    break;
            }
        }

        /// <summary>
        /// Formats a bound value for display, e.g. a version object prints through ToString(),
        /// while null shows the localized "NA".
        /// </summary>
        private static string NAConversion(object obj)
        {
            if (obj != null)
                return obj.ToString();
            return "NA".Localize();
        }

        /// <summary>
        /// Undoes what OnCreateView set up: it unsubscribes from the model and disposes each
        /// binding so the old views are no longer updated.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            if (_model != null)
            {
                _model.UpdateStatus -= new Action<string>(model_UpdateStatus);
            }
            if (_bindings != null)
            {
                foreach (var disposable in _bindings)
                {
                    disposable.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Form for report and job details; each text field sends what the user types into the matching
    /// DeviceUserInfoSetup property.
    /// </summary>
    public class DeviceUserInfoFragment : SetupFragment
    {
        private DeviceUserInfoSetup _model;
        private List<IDisposable> _bindings = new List<IDisposable>();

        public DeviceUserInfoFragment(DeviceUserInfoSetup model)
            : base(model)
        {            
            _model = model;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.DeviceUserInfoFragment, null);
            view.FindViewById<TextView>(Resource.Id.companyLbl).Text = "Report/Company Name".Localize();
            view.FindViewById<TextView>(Resource.Id.add2lbl).Text = "Address".Localize();
            view.FindViewById<TextView>(Resource.Id.customerLbl).Text = "Customer".Localize();
            view.FindViewById<TextView>(Resource.Id.locationLbl).Text = "Location".Localize();
            view.FindViewById<TextView>(Resource.Id.jobIDLbl).Text = "Job ID".Localize();
            view.FindViewById<TextView>(Resource.Id.operatorLbl).Text = "Operator".Localize();
            view.FindViewById<TextView>(Resource.Id.cableIDLbl).Text = "Cable ID".Localize();
            view.FindViewById<TextView>(Resource.Id.connectorLbl).Text = "Connector".Localize();
            view.FindViewById<TextView>(Resource.Id.fiberIDBaseLbl).Text = "Fiber ID Base".Localize();
            view.FindViewById<TextView>(Resource.Id.jobCommentsLbl).Text = "Job Comments".Localize();

            // On phones each label is limited to about two sevenths of the usable width, so labels
            // wrap instead of crowding out the edit fields.
            if (Resources.GetBoolean(Resource.Boolean.isPhone))
            {
                // Usable width is the screen width minus 10 dp on each side, divided by 3.5 and
                // rounded. E.g. 1080 px wide, with DpToPx(10) returning 30: (1080 - 60) / 3.5 +
                // 0.5 = 291.9, truncated to 291.
                var maxWidth = (int)((Resources.DisplayMetrics.WidthPixels - 2 * DroidUtils.DpToPx(10)) / 3.5 + 0.5);
                view.FindViewById<TextView>(Resource.Id.companyLbl).SetMaxWidth(maxWidth);
                view.FindViewById<TextView>(Resource.Id.add2lbl).SetMaxWidth(maxWidth);
                view.FindViewById<TextView>(Resource.Id.customerLbl).SetMaxWidth(maxWidth);
                view.FindViewById<TextView>(Resource.Id.locationLbl).SetMaxWidth(maxWidth);
                view.FindViewById<TextView>(Resource.Id.jobIDLbl).SetMaxWidth(maxWidth);
                view.FindViewById<TextView>(Resource.Id.operatorLbl).SetMaxWidth(maxWidth);
                view.FindViewById<TextView>(Resource.Id.cableIDLbl).SetMaxWidth(maxWidth);
                view.FindViewById<TextView>(Resource.Id.connectorLbl).SetMaxWidth(maxWidth);
                view.FindViewById<TextView>(Resource.Id.fiberIDBaseLbl).SetMaxWidth(maxWidth);
                view.FindViewById<TextView>(Resource.Id.jobCommentsLbl).SetMaxWidth(maxWidth);
            }

            if (_model != null)
            {
                // OneWayToSource: edits in the view flow into the model property named by the
                // string; that name has to match a real model property.
                _bindings.Add(new TextViewBinding(_model, "Company", view.FindViewById<TextView>(Resource.Id.companyET), PropertyBinderMode.OneWayToSource, true));
                _bindings.Add(new TextViewBinding(_model, "Address", view.FindViewById<TextView>(Resource.Id.address2ET), PropertyBinderMode.OneWayToSource, true));
                _bindings.Add(new TextViewBinding(_model, "Customer", view.FindViewById<TextView>(Resource.Id.customerET), PropertyBinderMode.OneWayToSource, true));
                _bindings.Add(new TextViewBinding(_model, "Location", view.FindViewById<TextView>(Resource.Id.locationET), PropertyBinderMode.OneWayToSource, true));
                _bindings.Add(new TextViewBinding(_model, "JobID", view.FindViewById<TextView>(Resource.Id.jobIDET), PropertyBinderMode.OneWayToSource, true));
                _bindings.Add(new TextViewBinding(_model, "Operator", view.FindViewById<TextView>(Resource.Id.operatorET), PropertyBinderMode.OneWayToSource, true));
                _bindings.Add(new TextViewBinding(_model, "CableID", view.FindViewById<TextView>(Resource.Id.cableIDET), PropertyBinderMode.OneWayToSource, true));
                _bindings.Add(new TextViewBinding(_model, "Connector", view.FindViewById<TextView>(Resource.Id.connetorET), PropertyBinderMode.OneWayToSource, true));
                _bindings.Add(new TextViewBinding(_model, "FiberIDBase", view.FindViewById<TextView>(Resource.Id.fiberIDBaseET), PropertyBinderMode.OneWayToSource, true));
                _bindings.Add(new TextViewBinding(_model, "JobComments", view.FindViewById<TextView>(Resource.Id.jobCommentsET), PropertyBinderMode.OneWayToSource, true));
                // Load runs only after all ten bindings exist.
                _model.Load();
            }
            return view;
        }

        /// <summary>
        /// Hides the soft keyboard when the page is paused, using whichever view holds focus in the
        /// activity; with no focused view there is nothing to hide.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            if (Activity.CurrentFocus != null)
            {
                InputMethodManager inputManager = (InputMethodManager)Android.App.Application.Context.GetSystemService(Context.InputMethodService);
                inputManager.HideSoftInputFromWindow(Activity.CurrentFocus.WindowToken, HideSoftInputFlags.None);
            }
        }

        /// <summary>
        /// Disposes the bindings made in OnCreateView so the detached text views stop writing into
        /// the model.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            foreach (var disposable in _bindings)
            {
                disposable.Dispose();
            }
        }
    }

    /// <summary>
    /// Progress dialog for diagnostic report creation. It follows the diagnostics object's
    /// Gathering, Zipping, Finished and Cancelled states, and its Cancel button sets a flag that is
    /// handed back to the diagnostics through the progress event arguments.
    /// </summary>
    public class DiagReportStatusDialog : FCMDialog
    {
        private FCMobileDiagnostics _diag;
        private Android.App.ProgressDialog dialog;
        private Button _okayBtn;
        /// <summary>
        /// Set by either cancel handler and read on the worker thread in diag_ProgressEvent, which
        /// copies it into the event arguments.
        /// </summary>
        private bool _cancel;

        public DiagReportStatusDialog(FCMobileDiagnostics diag)
        {
            _diag = diag;
            // Subscribing in the constructor means progress is tracked even before the dialog is
            // created; the handler is removed in OnDismiss.
            _diag.ProgressEvent += new EventHandler<FCMobileDiagEventArgs>(diag_ProgressEvent);
        }

        protected override Android.App.Dialog CreateDialog(Bundle savedInstanceState)
        {
            dialog = new Android.App.ProgressDialog(Activity);
            dialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
            dialog.SetTitle("Diagnostic Report".Localize());
            dialog.SetCancelable(false);
            dialog.SetCanceledOnTouchOutside(false);
            // Passing null hides the "current/max" count, so only the bar and the percentage show.
            dialog.SetProgressNumberFormat(null);

            dialog.SetButton((int)DialogButtonType.Negative, "Cancel".Localize(), (o, e) => { _cancel = true; });
            dialog.SetButton((int)DialogButtonType.Positive, "OK".Localize(), (o, e) => { });

            // Sets the starting message and progress from the diagnostics' current state, since
            // events sent before this point did not reach a dialog.
            SyncWithModel(_diag.Status, _diag.FractionCompleted);

            return dialog;
        }

        protected override bool ShouldPreventDismissOnBackButton()
        {
            return true;
        }

        /// <summary>
        /// The button views exist only once the dialog is shown, so the OK and Cancel buttons are
        /// looked up here by their standard Android ids.
        /// </summary>
        protected override void OnDialogShown()
        {
            base.OnDialogShown();
            if (dialog.Window != null && dialog.Window.DecorView != null)
            {
                _okayBtn = (Button)dialog.Window.DecorView.FindViewById(Android.Resource.Id.Button1);
                var cancelBtn = (Button)dialog.Window.DecorView.FindViewById(Android.Resource.Id.Button2);
                // Cancelling while Gathering only sets the flag and leaves the dialog open, so the
                // worker can see the flag and report Cancelled; in any other state the dialog is
                // dismissed at once.
                cancelBtn.Click += (o, e) =>
                {
                    _cancel = true;
                    if (_diag.Status != FCMobileDiagStatus.Gathering)
                        Dismiss();
                };
                // OK stays disabled while work is in progress; SyncWithModel enables it on
                // Finished or Cancelled.
                if (_diag.Status == FCMobileDiagStatus.Gathering ||
                    _diag.Status == FCMobileDiagStatus.Zipping)
                {
                    _okayBtn.Enabled = false;
                }
            }
        }

        private void diag_ProgressEvent(object sender, FCMobileDiagEventArgs e)
        {
            // The cancel flag is written into the event arguments on the raising thread, before
            // returning, so the code that raised the event can read e.Cancel when the handler
            // returns. The UI update is then posted asynchronously.
            if (!UIApp.IsMainThread())
            {
                //returning the value from the delegate call doesn't seem to work, so a reference argument is used
                //retrieving the value may only need to be done when ending, but since only gathering can be canceled,
                //it doesn't matter
                e.Cancel = _cancel;

                UIApp.BeginInvokeOnUIThread(() => { diag_ProgressEvent(sender, e); });
                return;
            }

            SyncWithModel(e.Status, e.FractionCompleted);
        }

        /// <summary>
        /// Maps a diagnostics state to the dialog message and progress bar. _okayBtn is null until
        /// the dialog has been shown, hence the checks.
        /// </summary>
        private void SyncWithModel(FCMobileDiagStatus status, double fractionCompleted)
        {
            switch (status)
            {
                case FCMobileDiagStatus.Gathering:
                    dialog.SetMessage("Gathering information...".Localize());
                    break;
                case FCMobileDiagStatus.Zipping:
                    dialog.SetMessage("Zipping...".Localize());
                    break;
                case FCMobileDiagStatus.Finished:
                    dialog.SetMessage("Finished".Localize());
                    if (_okayBtn != null)
                    {
                        _okayBtn.Enabled = true;
                    }
                    break;
                case FCMobileDiagStatus.Cancelled:
                    dialog.SetMessage("Cancelled".Localize());
                    if (_okayBtn != null)
                    {
                        _okayBtn.Enabled = true;
                    }
                    break;
            }

            // NaN means progress is unknown, so the bar spins instead. Otherwise a fraction of
            // 0.456 becomes Math.Round(45.6) = 46 percent.
            if (Double.IsNaN(fractionCompleted))
            {
                dialog.Indeterminate = true;
            }
            else
            {
                dialog.Indeterminate = false;
                dialog.Progress = (int)Math.Round(fractionCompleted * 100);
            }
        }

        /// <summary>
        /// Unsubscribing on dismiss stops further progress events from reaching a closed dialog.
        /// </summary>
        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);

            if (_diag != null)
            {
                _diag.ProgressEvent -= new EventHandler<FCMobileDiagEventArgs>(diag_ProgressEvent);
            }
        }
    }

    /// <summary>
    /// Modal dialog that follows a firmware write. It spins while writing, then shows a success or
    /// error message and enables OK. When the status arrives on a worker thread, that thread is
    /// held at "Status_Finished" until the dialog is dismissed.
    /// </summary>
    public class FirmwareUpdateStatusDialog : FCMDialog
    {
        public FirmwareUpdateStatusDialog()
        { }

        public FirmwareUpdateStatusDialog(CommonFirmwareUpdateModel model)
        {
            _model = model;
            // Subscribed for the dialog's lifetime and removed in OnDestroy. With the
            // parameterless constructor no model is attached and no status is ever received.
            _model.UpdateStatus += new Action<string>(model_UpdateStatus);
        }

        protected override Android.App.Dialog CreateDialog(Bundle savedInstanceState)
        {
            dialog = new Android.App.ProgressDialog(Activity);
            dialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
            dialog.Indeterminate = true;

            // The localized text is kept so OnDialogShown can find the message TextView by
            // matching it.
            _writingFirmware = "Writing Firmware".Localize();
            dialog.SetMessage(_writingFirmware);

            dialog.SetCancelable(false);
            dialog.SetCanceledOnTouchOutside(false);
            dialog.SetProgressNumberFormat(null);
            // Both progress texts are hidden; the bar alone shows the state.
            dialog.SetProgressPercentFormat(null as NumberFormat);

            // The OK button has no handler of its own: pressing it simply dismisses the dialog,
            // which releases any waiting worker thread in OnDismiss.
            dialog.SetButton((int)DialogButtonType.Positive, "OK".Localize(), (o, e) => { });

            return dialog;
        }

        protected override bool ShouldPreventDismissOnBackButton()
        {
            return true;
        }

        protected override void OnDialogShown()
        {
            base.OnDialogShown();

            if (dialog.Window != null && dialog.Window.DecorView != null)
            {
                // OK stays disabled until "Status_Finished", so with cancel-on-touch and the back
                // button also blocked, the dialog cannot be closed while the write is running.
                _okayBtn = (Button)dialog.Window.DecorView.FindViewById(Android.Resource.Id.Button1);
                _okayBtn.Enabled = false;
                var texts = DroidUtils.GetChildren(dialog.Window.DecorView)
                    .OfType<TextView>();
                // Finds the message TextView among all child views by its current text. If none
                // matches, it stays null and the error styling later is skipped.
                _messageTextView = texts.FirstOrDefault(t => t.Text == _writingFirmware);
            }
        }

        private void model_UpdateStatus(string status)
        {
            // For "Status_Finished" the worker thread posts the UI update and then blocks on a new
            // wait handle. OnDismiss sets the handle, so the worker only continues after the user
            // closes the dialog.
            if (!UIApp.IsMainThread())
            {
                UIApp.BeginInvokeOnUIThread(() => { model_UpdateStatus(status); });
                if (status == "Status_Finished")
                {
                    _closedWaitHandle = new System.Threading.ManualResetEvent(false);
                    _closedWaitHandle.WaitOne();
                }
                return;
            }

            switch (status)
            {
                // The bar is filled to 100 and the dialog becomes closable by OK or by touching
                // outside it.
                case "Status_Finished":
                    dialog.Indeterminate = false;
                    dialog.Progress = 100;
                    dialog.SetCanceledOnTouchOutside(true);
                    _okayBtn.Enabled = true;

                    switch (_model.UpdateResult)
                    {
                        // Success returns early, so its message keeps the normal style; every
                        // other result falls through to the red, bold styling below.
                        case SmartClassFiber.FirmwareResult.Success:
                            dialog.SetMessage("Firmware Success".Localize());
                            return;
                        case SmartClassFiber.FirmwareResult.WriteConnectionLost:
                            // The localized text has one product name in it swapped for another
                            // before it is shown.
                            dialog.SetMessage("Firmware Connection Lost".Localize().Replace("FiberChekPRO", "FiberChekMOBILE"));
                            break;
                        default:
                            dialog.SetMessage("Firmware Failed".Localize());
                            break;
                    }
                    if (_messageTextView != null)
                    {
                        _messageTextView.SetTextColor(Android.Graphics.Color.Rgb(216, 0, 0));
                        _messageTextView.SetTypeface(_messageTextView.Typeface, TypefaceStyle.Bold);
                    }
                    break;
            }
        }

        /// <summary>
        /// Releases the worker thread blocked in model_UpdateStatus, if one is waiting.
        /// </summary>
        public override void OnDismiss(Android.Content.IDialogInterface dialog)
        {
            base.OnDismiss(dialog);

            if (_closedWaitHandle != null)
            {
                _closedWaitHandle.Set();
            }
        }

        /// <summary>
        /// Unsubscribing here rather than in OnDismiss keeps the dialog listening until the
        /// fragment itself is destroyed.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();

            if (_model != null)
            {
                _model.UpdateStatus -= new Action<string>(model_UpdateStatus);
            }
        }

        private CommonFirmwareUpdateModel _model;
        private ProgressDialog dialog;
        private Button _okayBtn;
        private System.Threading.ManualResetEvent _closedWaitHandle;
        private TextView _messageTextView;
        private string _writingFirmware;
    }
}
