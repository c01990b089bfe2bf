// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    /// <summary>A part of an activity's screen; its FragmentManager drives its lifecycle with the activity's.</summary>
    public class Fragment : Java.Lang.Object
    {
        internal int State;
        internal ViewGroup Container;

        public Activity Activity { get; internal set; }

        public Context Context { get { return Activity; } }

        public FragmentManager FragmentManager { get; internal set; }

        /// <summary>
        /// With no activity attached, this throws NullReferenceException in this stub, whereas
        /// Android's Fragment throws IllegalStateException.
        /// </summary>
        public Android.Content.Res.Resources Resources { get { return Activity.Resources; } }

        public Bundle Arguments { get; set; }

        public bool RetainInstance { get; set; }

        public View View { get; internal set; }

        public int Id { get; internal set; }

        public string Tag { get; internal set; }

        public void StartActivity(Intent intent)
        {
            Activity.StartActivity(intent);
        }

        public virtual void OnAttach(Activity activity)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        /// <summary>Makes the fragment's view (a dialog fragment makes its dialog too).</summary>
        internal virtual void PerformCreateView()
        {
            // The saved state given here and to OnViewCreated is always null in this stub, while
            // Android passes the fragment's saved Bundle when it is recreated.
            View = OnCreateView(LayoutInflater.From(Activity), Container, null);
            if (View == null)
                return;
            if (Container != null)
                Container.AddView(View);
            OnViewCreated(View, null);
        }

        internal virtual void PerformDestroyView()
        {
            OnDestroyView();
            if (View != null && Container != null)
                Container.RemoveView(View);
            View = null;
        }
    }
}
