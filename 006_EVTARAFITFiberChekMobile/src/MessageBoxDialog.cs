/*
 * Modal message box built on FCMDialog. The constructor stores the caption, message, allowed
 * responses and a callback, and CreateDialog builds an AlertDialog whose buttons match those
 * responses. Each button records its answer in _response, and OnDismiss passes that answer to the
 * callback. The callback is the only way a caller learns the choice, and it runs on each
 * dismissal, whichever way the dialog closed.
 */
using System;

using Android.OS;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;

using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Mobile.UI;

using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Mobile
{
	/// <summary>
	/// A simple version of a message box that uses a modal dialog.
	/// </summary>
	public class MessageBoxDialog : FCMDialog
	{
		public MessageBoxDialog (String caption, String message, 
            MessageBoxResponse possibleResponses, Action<MessageBoxResponse> callback)
			: base()
		{
			// Retaining the instance keeps the fields across activity re-creation, since caption,
			// message and callback live only in fields and are never saved to a Bundle.
			RetainInstance = true;
            this._caption = caption;
            this._message = message;
            this._possibleResponses = possibleResponses;
            this._callback = callback;
            // The callback receives None if a dialog that is not OK-only is dismissed without
            // pressing a button.
            this._response = MessageBoxResponse.None;
		}

        protected override Android.App.Dialog CreateDialog(Bundle savedInstanceState)
        {
            var builder = new AlertDialog.Builder(this.Activity);
            builder.SetTitle(this._caption);
            builder.SetIcon(Resource.Drawable.info_small);
            builder.SetMessage(this._message);

            // OK shows one OK button; YesNo shows Yes and No; YesNoCancel adds Cancel as the
            // neutral button. Cancel, OKCancel and any other value fall to the default branch,
            // which shows OK and Cancel.
            switch (_possibleResponses)
            {
                case MessageBoxResponse.OK: 
                    builder.SetPositiveButton(LocalizationExtensions.Localize("OK"), delegate(Object o, DialogClickEventArgs e) {
                        // no problem here setting field
                        this._response = MessageBoxResponse.OK;
                    });
                    break;
                case MessageBoxResponse.Cancel:
                case MessageBoxResponse.OKCancel:
                default:
                    // The handlers only record the answer. The AlertDialog dismisses itself after
                    // a button click, which triggers OnDismiss and the callback.
                    builder.SetPositiveButton(LocalizationExtensions.Localize("OK"), delegate(Object o, DialogClickEventArgs e) {
                        this._response = MessageBoxResponse.OK;
                    });
                    builder.SetNegativeButton(LocalizationExtensions.Localize("Cancel"), delegate(Object o, DialogClickEventArgs e) {
                        this._response = MessageBoxResponse.Cancel;
                    });
                    break;
                case MessageBoxResponse.YesNo: 
                    builder.SetPositiveButton(LocalizationExtensions.Localize("Yes"), delegate(Object o, DialogClickEventArgs e) {
                        this._response = MessageBoxResponse.Yes;
                    });
                    builder.SetNegativeButton(LocalizationExtensions.Localize("No"), delegate(Object o, DialogClickEventArgs e) {
                        this._response = MessageBoxResponse.No;
                    });
                    break;
                case MessageBoxResponse.YesNoCancel:
                    builder.SetPositiveButton(LocalizationExtensions.Localize("Yes"), delegate(Object o, DialogClickEventArgs e) {
                        this._response = MessageBoxResponse.Yes;
                    });
                    builder.SetNegativeButton(LocalizationExtensions.Localize("No"), delegate(Object o, DialogClickEventArgs e) {
                        this._response = MessageBoxResponse.No;
                    });
                    builder.SetNeutralButton(LocalizationExtensions.Localize("Cancel"), delegate(Object o, DialogClickEventArgs e) {
                        this._response = MessageBoxResponse.Cancel;
                    });
                    break;
            }

            var alert = builder.Create();
            // Dialogs that ask a real question must be answered with a button, so a touch outside
            // cannot close them; an OK-only box may close that way.
            if (_possibleResponses != MessageBoxResponse.OK) {
                alert.SetCanceledOnTouchOutside(false);
            }
            return alert;
        }

        protected override bool ShouldPreventDismissOnBackButton()
        {
            // Returns true for every mode except OK-only, letting the base class stop the back
            // button from closing a dialog that needs an answer.
            return (_possibleResponses != MessageBoxResponse.OK);
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            // For an OK-only box, closing by any route counts as OK, so the callback never gets
            // None in that mode.
            if (_possibleResponses == MessageBoxResponse.OK)
            {
                this._response = MessageBoxResponse.OK;
            }
            // The callback is optional; with none set, the answer is dropped.
            if (this._callback != null)
                this._callback(this._response);
        }

        String _caption;
        String _message;
        MessageBoxResponse _possibleResponses;
        Action<MessageBoxResponse> _callback;
        MessageBoxResponse _response;
	}
}
