// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    /// <summary>The app's Application: the host creates it (with its (IntPtr, JniHandleOwnership) constructor) and calls OnCreate.</summary>
    public class Application : ContextWrapper
    {
        private readonly System.Collections.Generic.List<IActivityLifecycleCallbacks> _callbacks = new System.Collections.Generic.List<IActivityLifecycleCallbacks>();

        public Application()
        {
            // Context is whichever Application was constructed last in this stub, whereas in
            // Xamarin.Android Application.Context comes from the runtime's application context.
            Context = this;
        }

        protected Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
            Context = this;
        }

        /// <summary>The app's application context.</summary>
        public static Context Context { get; private set; }

        internal static Application Current { get { return (Application)Context; } }

        public virtual void OnCreate()
        {
        }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            _callbacks.Add(callback);
        }

        internal void ForEachCallback(Action<IActivityLifecycleCallbacks> call)
        {
            foreach (var callback in _callbacks.ToArray())
                call(callback);
        }

        public interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);

            void OnActivityStarted(Activity activity);

            void OnActivityResumed(Activity activity);

            void OnActivityPaused(Activity activity);

            void OnActivityStopped(Activity activity);

            void OnActivitySaveInstanceState(Activity activity, Bundle outState);

            void OnActivityDestroyed(Activity activity);
        }
    }
}
