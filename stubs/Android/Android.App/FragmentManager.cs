// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// Keeps an activity's fragments and moves each through its lifecycle as far as the activity's state
    /// (Created, Started, Resumed). Transactions take effect on Commit.
    /// </summary>
    public class FragmentManager : Java.Lang.Object
    {
        internal const int Initializing = 0, Created = 1, Started = 2, Resumed = 3;

        private readonly Activity _activity;
        private readonly List<Fragment> _added = new List<Fragment>();
        private readonly Stack<Action> _backStack = new Stack<Action>();
        private int _state;

        internal FragmentManager(Activity activity)
        {
            _activity = activity;
        }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        public T FindFragmentById<T>(int id) where T : Fragment
        {
            return (T)_added.LastOrDefault(f => f.Id == id);
        }

        /// <summary>Undoes the last transaction put on the back stack, if any.</summary>
        public bool PopBackStackImmediate()
        {
            if (_backStack.Count == 0)
                return false;
            _backStack.Pop()();
            return true;
        }

        internal void PushBackStack(Action undo)
        {
            _backStack.Push(undo);
        }

        internal IEnumerable<Fragment> InContainer(int containerId)
        {
            return _added.Where(f => f.Id == containerId).ToList();
        }

        internal void Add(Fragment fragment, int containerId, string tag)
        {
            fragment.Id = containerId;
            fragment.Tag = tag;
            fragment.Container = containerId == 0 ? null : _activity.FindViewById<ViewGroup>(containerId);
            _added.Add(fragment);
            MoveTo(fragment, _state);
        }

        internal void Remove(Fragment fragment)
        {
            if (_added.Remove(fragment))
                MoveTo(fragment, Initializing);
        }

        /// <summary>A fragment element of a layout: made at once, its view put in the layout with the element's id.</summary>
        internal void AddFromLayout(Fragment fragment, int id, ViewGroup parent)
        {
            fragment.Id = id;
            fragment.Container = parent;
            _added.Add(fragment);
            MoveTo(fragment, Math.Max(_state, Created));
            // If OnCreateView returned null, this throws NullReferenceException in this stub,
            // whereas Android throws IllegalStateException for a layout fragment that made no
            // view.
            fragment.View.Id = id;
        }

        internal void MoveTo(int state)
        {
            _state = state;
            foreach (var fragment in _added.ToList())
                MoveTo(fragment, state);
        }

        private void MoveTo(Fragment f, int state)
        {
            while (f.State < state)
            {
                switch (++f.State)
                {
                    case Created:
                        f.Activity = _activity;
                        f.FragmentManager = this;
                        f.OnAttach(_activity);
                        f.OnCreate(null);
                        f.PerformCreateView();
                        f.OnActivityCreated(null);
                        break;
                    case Started:
                        f.OnStart();
                        break;
                    case Resumed:
                        f.OnResume();
                        break;
                }
            }
            while (f.State > state)
            {
                switch (f.State--)
                {
                    case Resumed:
                        f.OnPause();
                        break;
                    case Started:
                        f.OnStop();
                        break;
                    // RetainInstance is not consulted here, so a retained fragment is destroyed
                    // and detached like any other; Android keeps it across the activity's
                    // recreation without calling OnDestroy.
                    case Created:
                        f.PerformDestroyView();
                        f.OnDestroy();
                        f.OnDetach();
                        f.Activity = null;
                        break;
                }
            }
        }
    }
}
