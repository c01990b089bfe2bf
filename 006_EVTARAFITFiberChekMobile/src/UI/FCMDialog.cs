using Android.App;
using Android.OS;

namespace EVTARA.FIT.FiberChek.Mobile.UI
{
    /// <summary>
    /// Base of the app's dialogs: a dialog fragment whose dialog the derived class makes in CreateDialog. It is told
    /// when its dialog is on screen (OnDialogShown), and the back key leaves it open when ShouldPreventDismissOnBackButton.
    /// </summary>
    public abstract class FCMDialog : DialogFragment
    {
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
