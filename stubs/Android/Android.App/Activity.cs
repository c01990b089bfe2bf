// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// A screen. The host creates it from a started Intent (sets Intent) and drives its lifecycle with the Perform*()
    /// methods, which call the On*() methods, the fragments' and the Application's lifecycle callbacks.
    /// Its views live in Window.DecorView; the options menu it creates is OptionsMenu.
    /// </summary>
    public class Activity : ContextWrapper
    {
        public Activity()
        {
            Window = new Window(this);
            FragmentManager = new FragmentManager(this);
        }

        public Intent Intent { get; set; }

        public string Title { get; set; }

        public Application Application { get { return Application.Current; } }

        public FragmentManager FragmentManager { get; private set; }

        public LayoutInflater LayoutInflater { get { return LayoutInflater.From(this); } }

        public MenuInflater MenuInflater { get { return new MenuInflater(this); } }

        public Window Window { get; private set; }

        public IWindowManager WindowManager { get { return GetSystemService(WindowService).JavaCast<IWindowManager>(); } }

        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        public bool IsFinishing { get; private set; }

        public View CurrentFocus { get { return Window.DecorView.FindFocus(); } }

        /// <summary>The options menu made by OnCreateOptionsMenu; the host taps an item with PerformIdentifierAction.</summary>
        public IMenu OptionsMenu { get; private set; }

        public void SetContentView(int layoutResID)
        {
            Window.SetContentView(layoutResID);
        }

        public void SetContentView(View view)
        {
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

        public void RunOnUiThread(Action action)
        {
            if (Looper.MyLooper() == Looper.MainLooper)
                action();
            else
                new Handler(Looper.MainLooper).Post(action);
        }

        public virtual void Finish()
        {
            IsFinishing = true;
            ActivityThread.NotifyChanged();
        }

        /// <summary>Finishes this instance and starts a new one with the same Intent, handing it what this one retains.</summary>
        public void Recreate()
        {
            Finish();
            Intent.RetainedInstance = OnRetainNonConfigurationInstance();
            StartActivity(Intent);
        }

        /// <summary>What the previous instance retained when it was recreated (null otherwise).</summary>
        public Java.Lang.Object LastNonConfigurationInstance { get { return Intent == null ? null : Intent.RetainedInstance; } }

        public virtual Java.Lang.Object OnRetainNonConfigurationInstance()
        {
            return null;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>The host's back key: pops the fragment back stack, else finishes.</summary>
        public virtual void OnBackPressed()
        {
            if (!FragmentManager.PopBackStackImmediate())
                Finish();
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public virtual void OnTrimMemory(TrimMemory level)
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
            FragmentManager.MoveTo(FragmentManager.Created);
            Application.ForEachCallback(c => c.OnActivityCreated(this, savedInstanceState));
            var menu = new Menu(this);
            OptionsMenu = OnCreateOptionsMenu(menu) ? menu : null;
        }

        public void PerformStart()
        {
            OnStart();
            FragmentManager.MoveTo(FragmentManager.Started);
            Application.ForEachCallback(c => c.OnActivityStarted(this));
        }

        public void PerformResume()
        {
            OnResume();
            FragmentManager.MoveTo(FragmentManager.Resumed);
            Application.ForEachCallback(c => c.OnActivityResumed(this));
        }

        public void PerformPause()
        {
            FragmentManager.MoveTo(FragmentManager.Started);
            OnPause();
            Application.ForEachCallback(c => c.OnActivityPaused(this));
        }

        public void PerformStop()
        {
            FragmentManager.MoveTo(FragmentManager.Created);
            OnStop();
            Application.ForEachCallback(c => c.OnActivityStopped(this));
        }

        public void PerformDestroy()
        {
            FragmentManager.MoveTo(FragmentManager.Initializing);
            OnDestroy();
            Application.ForEachCallback(c => c.OnActivityDestroyed(this));
        }
    }
}
