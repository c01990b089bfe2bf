using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;

namespace EVTARA.FIT.FiberChek.Mobile.UI
{
    /// <summary>
    /// Base of the app's dialogs: a dialog fragment whose dialog the derived class makes in CreateDialog. It is told
    /// when its dialog is on screen (OnDialogShown), and the back key leaves it open when ShouldPreventDismissOnBackButton.
    /// Dismissed is raised when the dialog goes; IconTintColor is the colour its icon is drawn in (none: as it is).
    /// </summary>
    public abstract class FCMDialog : DialogFragment
    {
        public event EventHandler Dismissed;

        protected Color? IconTintColor { get; set; }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            if (Dismissed != null)
                Dismissed(this, EventArgs.Empty);
        }

        protected abstract Dialog CreateDialog(Bundle savedInstanceState);

        protected virtual bool ShouldPreventDismissOnBackButton()
        {
            return false;
        }

        protected virtual void OnDialogShown()
        {
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = CreateDialog(savedInstanceState);
            Cancelable = !ShouldPreventDismissOnBackButton();
            dialog.ShowEvent += (s, e) => OnDialogShown();
            return dialog;
        }

        public void Show(Activity activity)
        {
            Show(activity.FragmentManager, GetType().Name);
        }

        public void Show(Fragment fragment)
        {
            Show(fragment.Activity);
        }
    }
}
