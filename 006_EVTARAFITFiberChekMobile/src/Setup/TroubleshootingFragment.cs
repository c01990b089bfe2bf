/*
 * Provides the troubleshooting screen: it builds a zipped diagnostics report at a fixed Downloads
 * path and shares it through a send intent, toggles device message trace logging, edits the TCP
 * send delay, and reinitializes the device connection. Report generation runs on a background
 * thread; the first progress event of a run opens a status dialog on the UI thread, and at the end
 * the file is media-scanned and the label and send button are refreshed on the UI thread. Logging
 * and delay edits change static settings at once and are committed to shared preferences.
 * Reinitialization first finishes the hosting SetupActivity, then queues ReinitDeviceConnection on
 * the thread pool once that activity raises Finished.
 */
using System;
using System.IO;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Content;
using Android.Text;
using Android.Media;
using EVTARA.FIT.FiberChek.Diagnostics;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.SmartClassFiber;
using Unity;
using Environment = Android.OS.Environment;

namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
    public partial class TroubleshootingFragment : Fragment
    {
        private TextView _lastGenTxtView;
        private Button _genDiagBtn;
        private Button _sendDiagBtn;
        private Button _reinitCxnBtn;
        /// <summary>
        /// This is the full path of the report zip, used for generating, sending and showing the
        /// last-written time.
        /// </summary>
        private string _diagZipFile;
        private string _archivesDir;
        /// <summary>
        /// This stays null until the first progress event of the current run, and each new
        /// generation resets it.
        /// </summary>
        private DiagReportStatusDialog _statusDialog;
        private CheckBox _devMsgLoggingChkBx;
        private EditText _sendSleepField;
        /// <summary>
        /// This is assigned on the first reinitialize click only, and while it is non-null, later
        /// clicks do nothing.
        /// </summary>
        private SetupActivity _activity;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // RetainInstance keeps fields such as _activity and _statusDialog across activity
            // re-creation while a report or reinitialization is running.
            RetainInstance = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.SetupDiagnostics, container, false);
            _lastGenTxtView = view.FindViewById<TextView>(Resource.Id.LastGeneratedTxtView);
            _genDiagBtn = view.FindViewById<Button>(Resource.Id.GenerateDiagBtn);
            _sendDiagBtn = view.FindViewById<Button>(Resource.Id.SendDiagBtn);
            _reinitCxnBtn = view.FindViewById<Button>(Resource.Id.ReInitConnection);
            _genDiagBtn.Click += genDiagBtn_Click;
            _sendDiagBtn.Click += sendDiagBtn_Click;
            _reinitCxnBtn.Click += reinitCxnBtn_Click;
            var downloadFolderPath = global::Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
            _diagZipFile = Path.Combine(downloadFolderPath, "Zalronex", "FCMobileDiagnostics", "FCMobileDiag_Android.zip");
            // The reporting service's folder, resolved from the Unity container, is passed to the
            // diagnostics run as the archives directory.
            _archivesDir = Application.Current.Container.Resolve<IReporting>().Folder;

            // This runs after the button and label lookups above, because it sets the button's
            // Enabled state and the label's text.
            UpdateDiagUI();

            _devMsgLoggingChkBx = view.FindViewById<CheckBox>(Resource.Id.DevMsgLoggingChkBx);
            _devMsgLoggingChkBx.Checked = SCFBinaryMsgStream.IsTraceLoggingEnabled_Global;
            _devMsgLoggingChkBx.CheckedChange += devMsgLoggingChkBx_CheckedChange;

            _sendSleepField = view.FindViewById<EditText>(Resource.Id.SendSleepField);
            // The text is set before TextChanged is subscribed, so showing the current value does
            // not write it back to preferences.
            _sendSleepField.Text = TCPDeviceStream.SendSleepMS.ToInvariantString();
            _sendSleepField.TextChanged += sendSleepField_TextChanged;

            view.FindViewById<TextView>(Resource.Id.DiagnosticReportsLabel).Text = "Diagnostic Reports".Localize();
            _genDiagBtn.Text = "Generate diagnostics report".Localize();
            _sendDiagBtn.Text = "Send diagnostics report...".Localize();
            view.FindViewById<TextView>(Resource.Id.LoggingLabel).Text = "Logging".Localize();
            _devMsgLoggingChkBx.Text = "Enable device message logging".Localize();
            view.FindViewById<TextView>(Resource.Id.MiscLabel).Text = "Miscellaneous".Localize();
            view.FindViewById<TextView>(Resource.Id.SendMessageDelayLabel).Text = "Send message delay (ms)".Localize() + ":";
            _reinitCxnBtn.Text = "Reinitialize Current Device Connection".Localize();

            return view;
        }

        public override void OnPause()
        {
            base.OnPause();
            // This hides the soft keyboard, such as one opened by the send delay field, when the
            // screen is left.
            if (Activity.CurrentFocus != null)
            {
                var imm = (InputMethodManager)Android.App.Application.Context.GetSystemService("input_method");
                imm.HideSoftInputFromWindow(Activity.CurrentFocus.WindowToken, 0);
            }
        }

        private void UpdateDiagUI()
        {
            // With no zip present, the label shows the localized "Never" text and sending is
            // disabled, so sending requires an existing file.
            string lastWriteTime = "AutoOffTime.Never".Localize();
            if (File.Exists(_diagZipFile))
            {
                lastWriteTime = new FileInfo(_diagZipFile).LastWriteTime.ToString();
                _sendDiagBtn.Enabled = true;
            }
            else
                _sendDiagBtn.Enabled = false;

            _lastGenTxtView.Text = "Last generated: {#}".Localize(lastWriteTime);
        }

        private void genDiagBtn_Click(object sender, EventArgs e)
        {
            // The dialog is cleared so that the first progress event of this new run opens a fresh
            // status dialog.
            _statusDialog = null;
            UIApp.BeginInvokeOnBackgroundThread(GenDiagReport);
        }

        private void GenDiagReport()
        {
            string outputFile = _diagZipFile;
            string inputDir = FCProEnvironment.AppDataDirectory;

            // Any previous zip is deleted so the output reflects only this run.
            if (File.Exists(outputFile))
                File.Delete(outputFile);

            var diag = new FCMobileDiagnostics(outputFile, inputDir, _archivesDir, FCProEnvironment.InstallDirectory, Activity.FilesDir.AbsolutePath, Activity);
            diag.ProgressEvent += diag_ProgressEvent;
            // RunFullDiag runs on the background thread; the handler is detached afterward so
            // later runs of other instances cannot reach this fragment through it.
            diag.RunFullDiag();
            diag.ProgressEvent -= diag_ProgressEvent;

            // Scanning registers the new file with the media store so that it appears in the
            // Downloads listing.
            MediaScannerConnection.ScanFile(Activity, new String[] { outputFile }, null, null);
            UIApp.BeginInvokeOnUIThread(UpdateDiagUI);

            // Analytics failures are swallowed so they cannot disrupt the end of report
            // generation.
            try { ActivityMonitor.Instance.TrackEvent("Other", "Generate Diag Report", ""); }
            catch { }
        }

        private void diag_ProgressEvent(object sender, FCMobileDiagEventArgs e)
        {
            // The null check runs on the background thread, and the dialog is assigned inside the
            // UI-thread lambda; once it is set, later progress events create nothing here.
            if (_statusDialog == null)
            {
                UIApp.InvokeOnUIThread(() =>
                {
                    _statusDialog = new DiagReportStatusDialog((FCMobileDiagnostics)sender);
                    _statusDialog.Show(Activity.FragmentManager, "DiagReportStatusDialog");
                });
            }
        }

        private void sendDiagBtn_Click(object sender, EventArgs e)
        {
            var intent = new Intent(Intent.ActionSend);
            // The message/rfc822 type limits the chooser to email-capable apps; when no app can
            // handle it, ActivityNotFoundException is raised and shown as a toast.
            intent.SetType("message/rfc822");
            intent.PutExtra(Intent.ExtraSubject, "FiberChekMOBILE Diagnostics");
            intent.PutExtra(Intent.ExtraStream, Android.Net.Uri.Parse("file://" + _diagZipFile));
            try
            {
                StartActivity(Intent.CreateChooser(intent, "Send diagnostics using...".Localize()));
                ActivityMonitor.Instance.TrackEvent("Other", "Send Diag Report", "");
            }
            catch (ActivityNotFoundException)
            {
                Toast.MakeText(Activity, "There are no email clients installed.".Localize(), ToastLength.Short).Show();
            }
            catch (Exception ex)
            {
                UIApp.Current.OnUnhandledException(ex, false, false);
            }
        }

        private void devMsgLoggingChkBx_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            var enable = _devMsgLoggingChkBx.Checked;
            // The flag takes effect immediately and is stored under a key named after the static
            // property.
            SCFBinaryMsgStream.IsTraceLoggingEnabled_Global = enable;
            UIApp.Current.GetSharedPreferences().Edit().PutBoolean("SCFBinaryMsgStream.IsTraceLoggingEnabled_Global", enable).Commit();
        }

        private void sendSleepField_TextChanged(object sender, TextChangedEventArgs e)
        {
            int val;
            // Text that does not parse, such as an empty field while the user retypes, is ignored
            // and the last valid value stays in force; typing "25" applies and saves 25 ms.
            if (int.TryParse(_sendSleepField.Text, out val))
            {
                TCPDeviceStream.SendSleepMS = val;
                UIApp.Current.GetSharedPreferences().Edit().PutInt("TCPDeviceStream.SendSleepMS", val).Commit();
            }
        }

        private void reinitCxnBtn_Click(object sender, EventArgs e)
        {
            // If the host is not a SetupActivity, _activity stays null and the click does nothing.
            if (_activity == null)
            {
                _activity = Activity as SetupActivity;
                if (_activity != null)
                {
                    _activity.Finished += activity_Finished;
                    _activity.Finish();
                }
            }
        }

        private void activity_Finished(object sender, EventArgs e)
        {
            // The handler is detached so the same activity's Finished event cannot queue a second
            // reinitialization.
            if (_activity != null)
                _activity.Finished -= activity_Finished;
            ThreadPoolHelper.Enqueue(ReinitDeviceConnection);
        }
    }
}
