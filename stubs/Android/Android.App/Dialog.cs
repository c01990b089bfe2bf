// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// A dialog window: Show() puts it in ActivityThread.ShowingDialogs (creating its views the first time), Dismiss()
    /// takes it out. The host's back key calls OnBackPressed, which cancels a cancelable dialog.
    /// </summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private bool _created;

        public Dialog(Context context)
        {
            Context = context;
            Window = new Window(context);
            Cancelable = true;
        }

        public event EventHandler ShowEvent;

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        public Context Context { get; private set; }

        public Window Window { get; private set; }

        public bool IsShowing { get; private set; }

        public bool Cancelable { get; private set; }

        public string Title { get; private set; }

        public virtual void SetTitle(string title)
        {
            Title = title;
        }

        public void SetCancelable(bool flag)
        {
            Cancelable = flag;
        }

        /// <summary>
        /// The flag is ignored in this stub, unlike Android, where true makes a touch outside the
        /// dialog's window cancel it.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        public void SetContentView(View view)
        {
            Window.SetContentView(view);
        }

        public void SetContentView(View view, ViewGroup.LayoutParams @params)
        {
            view.LayoutParameters = @params;
            Window.SetContentView(view);
        }

        public View FindViewById(int id)
        {
            return Window.DecorView.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return Window.DecorView.FindViewById<T>(id);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public void Show()
        {
            if (!_created)
            {
                _created = true;
                OnCreate(null);
            }
            if (IsShowing)
                return;
            IsShowing = true;
            ActivityThread.ShowingDialogs.Add(this);
            ActivityThread.NotifyChanged();
            if (ShowEvent != null)
                ShowEvent(this, EventArgs.Empty);
        }

        public void Dismiss()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            ActivityThread.ShowingDialogs.Remove(this);
            ActivityThread.NotifyChanged();
            if (DismissEvent != null)
                DismissEvent(this, EventArgs.Empty);
        }

        public void Cancel()
        {
            if (CancelEvent != null)
                CancelEvent(this, EventArgs.Empty);
            Dismiss();
        }

        public virtual void OnBackPressed()
        {
            if (Cancelable)
                Cancel();
        }
    }
}
