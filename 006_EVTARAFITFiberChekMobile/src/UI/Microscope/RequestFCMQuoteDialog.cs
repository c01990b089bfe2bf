/*
 * Collects a user's contact details and response preferences in a modal form, checks the required
 * fields, fills a plain-text template and hands it to an email app through a share chooser. The
 * device kind and serial number come from the constructor and are written into both the email body
 * and an analytics event. CreateDialog inflates the layout and caches the field views,
 * OnDialogShown then takes over the Done button, and OnDoneClick validates, builds the body and
 * calls SendEmail before dismissing.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.DotNetCommons;
using System.Collections.Generic;
using Android.Support.V4.App;
using Android.Graphics;
using Android.Views;


namespace EVTARA.FIT.FiberChek.Mobile.UI.Microscope
{
    public class RequestFCMQuoteDialog : FCMDialog, View.IOnClickListener
    {
        /// <summary>
        /// Each bracketed placeholder is swapped for a field value or a checkbox mark in
        /// OnDoneClick, so placeholder text here must match the Replace calls exactly.
        /// </summary>
        private static string RequestQuoteTemplate =
            "Name: \t\t[NAME]\n" +
            "Company: \t[COMPANY]\n" +
            "Address: \t[ADDRESS]\n" +
            "Phone: \t[PHONE]\n" +
            "Email: \t\t[EMAIL]\n\n" +
            "Zalronex Sales Rep (Optional): \t[REP]\n" +
            "[CONTACTME] I would like to have a Zalronex Sales person contact me. (Optional)\n\n" +
            "Device: \t\t\t[DEVICE]\n" +
            "Device Serial Number: \t[LABEL]\n\n" +
            "How would you like to receive your response from Zalronex?\n" +
            "[PHONEME] Phone\n" +
            "[EMAILME] Email";

        private TextView _nameField;
        private TextView _companyField;
        private TextView _addressField;
        private TextView _phoneField;
        private TextView _emailField;
        private TextView _salesRepField;
        private CheckBox _contactMeChkBx;
        private CheckBox _phoneChkBx;
        private CheckBox _emailChkBx;
        /// <summary>
        /// Both values are set only by the two-argument constructor; with the parameterless one
        /// they stay null, and the Replace calls then remove the DEVICE and LABEL placeholders.
        /// </summary>
        private string _deviceKind;
        private string _serialNo;

        public RequestFCMQuoteDialog()
        {
        }

        public RequestFCMQuoteDialog(string deviceKind, string serialNo)
        {
            _deviceKind = deviceKind;
            _serialNo = serialNo;
        }

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Keeping the fragment instance across configuration changes preserves the device kind
            // and serial number, which are held only in fields and not saved to a bundle.
            RetainInstance = true;
        }

        protected override Dialog CreateDialog(Android.OS.Bundle savedInstanceState)
        {
            var bldr = new AlertDialog.Builder(this.Activity);
            var view = this.Activity.LayoutInflater.Inflate(Resource.Layout.request_fcm_info, null);

            // The cached views are read later by OnDoneClick, so they must be rebound every time
            // the dialog is rebuilt.
            _nameField = view.FindViewById<TextView>(Resource.Id.nameEditText);
            _companyField = view.FindViewById<TextView>(Resource.Id.companyEditText);
            _addressField = view.FindViewById<TextView>(Resource.Id.addressEditText);
            _phoneField = view.FindViewById<TextView>(Resource.Id.phoneEditText);
            _emailField = view.FindViewById<TextView>(Resource.Id.emailEditText);
            _salesRepField = view.FindViewById<TextView>(Resource.Id.repEditText);
            _contactMeChkBx = view.FindViewById<CheckBox>(Resource.Id.contactMeChkBox);
            _phoneChkBx = view.FindViewById<CheckBox>(Resource.Id.phoneMeChkBox);
            _emailChkBx = view.FindViewById<CheckBox>(Resource.Id.emailMeChkBox);
            // The source strings end in a colon, which is trimmed after localizing so the label
            // shows without it.
            view.FindViewById<TextView>(Resource.Id.quoteReqNameLbl).Text = "Quote Request/Name:".Localize().TrimEnd(':');
            view.FindViewById<TextView>(Resource.Id.companyLbl).Text = "Company".Localize();
            view.FindViewById<TextView>(Resource.Id.addressLbl).Text = "Address".Localize();
            view.FindViewById<TextView>(Resource.Id.phoneLbl).Text = "Phone".Localize();
            view.FindViewById<TextView>(Resource.Id.emailLbl).Text = "Email".Localize();
            view.FindViewById<TextView>(Resource.Id.repLbl).Text = "Sales Representative:".Localize().TrimEnd(':');
            _contactMeChkBx.Text = "I would like to be contacted by a EVTARA sales person.".Localize();
            view.FindViewById<TextView>(Resource.Id.contactMeLbl).Text = "How would you like to be contacted?".Localize();
            _phoneChkBx.Text = "Phone".Localize();
            _emailChkBx.Text = "Email".Localize();

            bldr.SetTitle("Request Quote".Localize());
            bldr.SetIcon(Resource.Drawable.failed);
            bldr.SetView(view);
            // Together with SetCanceledOnTouchOutside below, this means the form closes only
            // through Cancel or a successful Done.
            bldr.SetCancelable(false);
            bldr.SetNegativeButton("Cancel".Localize(), delegate(object o, DialogClickEventArgs e) { this.Dismiss(); });
            // The empty handler only makes the Done button exist; OnDialogShown later replaces its
            // click listener so a failed validation does not close the dialog.
            bldr.SetPositiveButton("Done".Localize(), delegate(object o, DialogClickEventArgs e) { });

            var dlg = (Dialog)bldr.Create();
            dlg.SetCanceledOnTouchOutside(false);

            return dlg;
        }

        protected override void OnDialogShown()
        {
            base.OnDialogShown();
            // GetButton returns the button only once the dialog is shown, hence the null check and
            // this hook instead of CreateDialog.
            var button = ((AlertDialog)Dialog).GetButton((int)DialogButtonType.Positive);
            if (button != null)
                button.SetOnClickListener(this);
        }

        void View.IOnClickListener.OnClick(View v)
        {
            OnDoneClick();
        }

        private void OnDoneClick()
        {
            string warningMsg = null;
            // Checks run in order and only the first failure is reported; for example, with both
            // name and company empty the user sees only the name message. Email and phone are
            // required only when their response checkbox is ticked.
            if (_nameField.Text.IsNullOrWhiteSpace())
                warningMsg = "Please enter your name.".Localize();
            else if (_companyField.Text.IsNullOrWhiteSpace())
                warningMsg = "Please enter your company name.".Localize();
            else if (!_emailChkBx.Checked && !_phoneChkBx.Checked)
                warningMsg = "Please select at least one option for receiving a response.".Localize();
            else if (_emailChkBx.Checked && _emailField.Text.IsNullOrWhiteSpace())
                warningMsg = "Please enter your email address.".Localize();
            else if (_phoneChkBx.Checked && _phoneField.Text.IsNullOrWhiteSpace())
                warningMsg = "Please enter your phone number.".Localize();

            if (warningMsg != null)
            {
                Toast.MakeText(Activity, warningMsg, ToastLength.Short).Show();
                return;
            }

            // Checkbox placeholders become "[X]" when ticked and "[ ]" otherwise, so a ticked
            // phone option yields "[X] Phone" in the body.
            var body = RequestQuoteTemplate
                .Replace("[NAME]", _nameField.Text)
                .Replace("[COMPANY]", _companyField.Text)
                .Replace("[ADDRESS]", _addressField.Text)
                .Replace("[PHONE]", _phoneField.Text)
                .Replace("[EMAIL]", _emailField.Text)
                .Replace("[REP]", _salesRepField.Text)
                .Replace("[CONTACTME]", _contactMeChkBx.Checked ? "[X]" : "[ ]")
                .Replace("[PHONEME]", _phoneChkBx.Checked ? "[X]" : "[ ]")
                .Replace("[EMAILME]", _emailChkBx.Checked ? "[X]" : "[ ]")
                .Replace("[DEVICE]", _deviceKind)
                .Replace("[LABEL]", _serialNo);

            SendEmail(body);
            // SendEmail handles its own exceptions, so the dialog is dismissed even when no email
            // app could be launched.
            Dismiss();
        }

        private void SendEmail(string body)
        {
            var recipient = "sales.leads@vendor.example";
            var intent = new Intent(Intent.ActionSend);
            intent.SetType("message/rfc822");
            intent.PutExtra(Intent.ExtraEmail, new string[] { recipient });
            intent.PutExtra(Intent.ExtraSubject, "Quote Request: FiberChekMOBILE Activation Key (SW-FCM-A1)");
            intent.PutExtra(Intent.ExtraText, body);
            try
            {
                // The analytics event is tracked only when StartActivity returns without throwing.
                StartActivity(Intent.CreateChooser(intent, "Send request using...".Localize()));

                var eventProps = new Dictionary<string, string>();
                eventProps.Add("device", _deviceKind);
                eventProps.Add("serNo", _serialNo);
                ActivityMonitor.Instance.TrackEvent("Other", "Quote Request / FCMobile Activation", eventProps, false);
            }
            catch (Android.Content.ActivityNotFoundException)
            {
                // Raised when no installed app can handle the send intent.
                Toast.MakeText(Activity, "There are no email clients installed.".Localize(), ToastLength.Short).Show();
            }
            catch (System.Exception err)
            {
                // Any other failure goes to the app-wide handler instead of escaping the click
                // callback.
                UIApp.Current.OnUnhandledException(err, false, false);
            }
        }
    }
}
