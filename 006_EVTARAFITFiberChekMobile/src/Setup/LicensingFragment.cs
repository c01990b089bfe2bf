/*
 * Shows which optional features (digital video, pass/fail analysis and, on some models, FC Mobile)
 * are licensed, and lets the user type a hexadecimal activation code to unlock one. OnCreateView
 * looks up the views and syncs them at once if the LicensingSetup model is already loaded.
 * Otherwise OnStart loads the model on a background thread and then calls SyncWithModel on the UI
 * thread. Pressing Done in a code field clears focus and calls OnCodeEntered, which runs the
 * unlock in the background and passes the result to OnCodeResult on the UI thread. There it either
 * shows an error or refreshes the rows through SyncWithModel.
 */
using System;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Mobile.UI.Microscope;
using EVTARA.FIT.Applications.Setup;
using Java.Lang;
using Debug = System.Diagnostics.Debug;
using Math = System.Math;
using StackTrace = System.Diagnostics.StackTrace;
using Android.Views.InputMethods;
using Android.Text;
using Application = Android.App.Application;
using Exception = System.Exception;

namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
    public class LicensingFragment : SetupFragment, IInputFilter
    {
        /// <summary>
        /// Used by the input filter: inserted text passes only if this pattern finds at least one
        /// hexadecimal digit in either letter case.
        /// </summary>
        private static readonly Regex HexCharRegex = new Regex("[A-F]|[a-f]|[0-9]");
        /// <summary>
        /// Returned from the input filter to drop the inserted characters; returning null instead
        /// keeps them as typed.
        /// </summary>
        private static readonly ICharSequence EMPTY_STRING = new Java.Lang.String("");

        public LicensingFragment(LicensingSetup model) : base(model)
        {
            _model = model;
        }

        public override void OnStart()
        {
            base.OnStart();
            // The model is loaded at most once here. If it is already loaded, OnCreateView has
            // already synced the views, so nothing is reloaded.
            if (!_model.IsLoaded)
            {
                // Load runs off the UI thread. SyncWithModel is then posted back because it writes
                // to views, which may only be touched on the UI thread.
                UIApp.BeginInvokeOnBackgroundThread(() =>
                                                        {
                                                            _model.Load();
                                                            UIApp.BeginInvokeOnUIThread(SyncWithModel);
                                                        });
            }
        }

        private ImageView _videoImgView;
        private ImageView _passFailImgView;
        private ImageView _fcmImgView;

        private EditText _videoCodeField;
        private EditText _passFailCodeField;
        private EditText _fcmCodeField;

        private TextView _serialNoTxtView;
        private TextView _col2HeaderTxtView;

        private Button _requestQuoteBtn;

        private LicensingSetup _model;

        #region SetupFragment Overrides
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View retView = inflater.Inflate(Resource.Layout.LicensingFragment, container, false);
            TableLayout licensingTableLayout = retView.FindViewById<TableLayout>(Resource.Id.licensingTableLayout);

            // Lets all three columns shrink so that long localized labels wrap instead of pushing
            // the table past the screen width.
            licensingTableLayout.SetColumnShrinkable(0, true);
            licensingTableLayout.SetColumnShrinkable(1, true);
            licensingTableLayout.SetColumnShrinkable(2, true);

            _videoImgView = retView.FindViewById<ImageView>(Resource.Id.videoOkImg);
            _passFailImgView = retView.FindViewById<ImageView>(Resource.Id.passFailOkImg);
            _fcmImgView = retView.FindViewById<ImageView>(Resource.Id.fcmOkImg);

            _videoCodeField = retView.FindViewById<EditText>(Resource.Id.videoCode);
            _passFailCodeField = retView.FindViewById<EditText>(Resource.Id.passFailCode);
            _fcmCodeField = retView.FindViewById<EditText>(Resource.Id.fcmCode);

            _serialNoTxtView = retView.FindViewById<TextView>(Resource.Id.serialNoField);
            _col2HeaderTxtView = retView.FindViewById<TextView>(Resource.Id.col2Header);

            _requestQuoteBtn = retView.FindViewById<Button>(Resource.Id.requestFCMQuoteBtn);

            // One filter instance, this fragment, is shared by the three code fields.
            // OnDestroyView replaces it with an empty array.
            IInputFilter[] filters = new IInputFilter[] { this };
            _videoCodeField.SetFilters(filters);
            _passFailCodeField.SetFilters(filters);
            _fcmCodeField.SetFilters(filters);

            _videoCodeField.EditorAction += codeField_EditorAction;
            _passFailCodeField.EditorAction += codeField_EditorAction;
            _fcmCodeField.EditorAction += codeField_EditorAction;
            _requestQuoteBtn.Click += requestQuoteBtn_Click;

            // Fills in the state straight away when the view is recreated after the model is
            // already loaded. Otherwise the load started in OnStart fills it in later.
            if (_model.IsLoaded)
            {
                SyncWithModel();
            }

            // The FC Mobile row is removed from layout entirely for these two models, so neither
            // its code field nor its status image is shown.
            if (_model.IsTantor || _model.IsSidewinder)
            {
                retView.FindViewById<TableRow>(Resource.Id.fcmRow).Visibility = ViewStates.Gone;
            }

            retView.FindViewById<TextView>(Resource.Id.serialNoHeader).Text = "Serial Number".Localize() + ":";

            // Placeholder until the background load finishes; SyncWithModel then overwrites it
            // with the model's serial number label.
            if (!_model.IsLoaded)
            {
                _serialNoTxtView.Text = "NA".Localize();
            }

            retView.FindViewById<TextView>(Resource.Id.col1Header).Text = "Function".Localize();
            retView.FindViewById<TextView>(Resource.Id.col2Header).Text = "Licensed".Localize();
            _col2HeaderTxtView.Text = "Activation Code".Localize();
            retView.FindViewById<TextView>(Resource.Id.videoLbl).Text = "Digital Video".Localize();
            retView.FindViewById<TextView>(Resource.Id.passFailLbl).Text = "Pass/Fail Analysis".Localize();
            _passFailCodeField.Hint = _videoCodeField.Hint = _fcmCodeField.Hint = "Enter code...".Localize();
            _requestQuoteBtn.Text = "Request Quote".Localize();

            return retView;
        }

        //FCM Request Quote
        private void requestQuoteBtn_Click(object sender, EventArgs e)
        {
            // The model name given to the quote dialog is chosen by device type: "FiberChek" when
            // IsTantor is set, otherwise "FBP-P5000i".
            var model = _model.IsTantor ? "FiberChek" : "FBP-P5000i";
            var screenNumber = _model.SerialNoLabel;
            var dialog = new RequestFCMQuoteDialog(model, screenNumber);
            dialog.Show(this);
        }

        private void codeField_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // Only the Done action starts code entry; other IME actions pass through untouched.
            if (e.ActionId == ImeAction.Done)
            {
                // Posted to run after the current event dispatch, so focus is cleared before the
                // code is read and checked.
                UIApp.BeginInvokeOnUIThread(() =>
                                                {
                                                    ((TextView)sender).ClearFocus();
                                                    OnCodeEntered(sender);
                                                });

                // Left unhandled so that the platform's default handling of the Done action still
                // runs.
                e.Handled = false;
            }
        }

        private void OnCodeEntered(object sender)
        {
            bool success = false;

            // Only the FC Mobile field starts an unlock here; a Done from the other two fields
            // reaches no branch and does nothing.
            if (sender == _fcmCodeField)
            {
                // Checked before any unlock attempt; when the device cannot enable FC Mobile, a
                // message is shown and the code is not submitted.
                if (!_model.CanEnableFCMobile)
                {
                    UIApp.Current.ShowMessageBoxAsync("NeedsFWUpdateToActivateFCM".Localize(), "",
                                                      MessageBoxResponse.Okay, null);
                    return;
                }

                // The text is read on the UI thread before switching threads, because the EditText
                // must not be read from the background thread.
                string text = _fcmCodeField.Text;
                // UnlockFCMobile runs in the background; its boolean result is then handed to
                // OnCodeResult back on the UI thread.
                UIApp.BeginInvokeOnBackgroundThread(() =>
                                                    {
                                                        success = _model.UnlockFCMobile(text);
                                                        UIApp.BeginInvokeOnUIThread(() => OnCodeResult(success));
                                                    });
            }
        }

        private void OnCodeResult(bool success)
        {
            // A wrong code leaves all views unchanged apart from the message box; only a success
            // refreshes the rows.
            if (!success)
            {
                UIApp.Current.ShowMessageBoxAsync("Incorrect activation code".Localize(), "", MessageBoxResponse.Okay, null);
                return;
            }
            SyncWithModel();
        }

        /// <summary>
        /// Repaints the serial number and each feature row from the model. A licensed feature gets
        /// an enabled status image and a disabled code field with no hint. An unlicensed one gets a
        /// disabled image, and its field is left as it is.
        /// </summary>
        private void SyncWithModel()
        {
            _serialNoTxtView.Text = _model.SerialNoLabel;

            /*VIDEO*/
            if (_model.IsVideoEnabled)
            {
                _videoImgView.Enabled = true;
                _videoCodeField.Enabled = false;
                _videoCodeField.Hint = null;
            }
            else
            {
                _videoImgView.Enabled = false;
            }

            /*PASS/FAIL*/
            if (_model.IsPassFailEnabled)
            {
                _passFailImgView.Enabled = true;
                _passFailCodeField.Enabled = false;
                _passFailCodeField.Hint = null;
            }
            else
            {
                _passFailImgView.Enabled = false;
            }
            
            /*FCM*/
            if (_model.IsFCMobileEnabled)
            {
                _fcmImgView.Enabled = true;
                _fcmCodeField.Enabled = false;
                _fcmCodeField.Hint = null;
            }
            else
            {
                _fcmImgView.Enabled = false;
            }

            // When all three features are licensed, no code can be entered, so the activation-code
            // column and all three fields are hidden.
            if (_model.IsFCMobileEnabled && _model.IsPassFailEnabled && _model.IsVideoEnabled)
            {
                _col2HeaderTxtView.Visibility = ViewStates.Gone;
                _videoCodeField.Visibility = ViewStates.Gone;
                _passFailCodeField.Visibility = ViewStates.Gone;
                _fcmCodeField.Visibility = ViewStates.Gone;
            }

            // The quote button is only useful while FC Mobile is still unlicensed, so it is hidden
            // once FC Mobile is enabled.
            if(_model.IsFCMobileEnabled)
            {
                _requestQuoteBtn.Visibility = ViewStates.Gone;
            }
        }

        //EditText validation
        ICharSequence IInputFilter.FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            // Only the span being inserted, from start to end, is tested; the text already in the
            // field (dest) is not examined.
            var filterString = source.SubSequenceFormatted(start, end).ToString();

            // For example, typing "g" matches nothing and is dropped via EMPTY_STRING, while
            // typing "7" matches and null keeps it as typed.
            return !HexCharRegex.IsMatch(filterString) ? EMPTY_STRING : null;
        }

        public override void OnPause()
        {
            base.OnPause();

            // Hides the soft keyboard when the fragment pauses, but only if some view in the
            // activity holds focus, since its window token is needed.
            if (Activity.CurrentFocus != null)
            {
                InputMethodManager imm =
                (InputMethodManager)Android.App.Application.Context.GetSystemService(Context.InputMethodService);
                imm.HideSoftInputFromWindow(Activity.CurrentFocus.WindowToken,
                                            HideSoftInputFlags.None);
            }
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Detaches the filters and handlers added in OnCreateView, so the fields no longer
            // hold references back to this fragment.
            _videoCodeField.SetFilters(new IInputFilter[] { });
            _passFailCodeField.SetFilters(new IInputFilter[] { });
            _fcmCodeField.SetFilters(new IInputFilter[] { });

            _videoCodeField.EditorAction -= codeField_EditorAction;
            _passFailCodeField.EditorAction -= codeField_EditorAction;
            _fcmCodeField.EditorAction -= codeField_EditorAction;
        }
        #endregion
    }
}
