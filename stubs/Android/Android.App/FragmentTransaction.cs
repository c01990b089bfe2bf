// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.App
{
    /// <summary>Fragment changes, made on Commit; AddToBackStack lets the back key undo them.</summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager _manager;
        private readonly List<Action> _do = new List<Action>();
        private readonly List<Action> _undo = new List<Action>();
        private bool _addToBackStack;

        internal FragmentTransaction(FragmentManager manager)
        {
            _manager = manager;
        }

        public FragmentTransaction Add(Fragment fragment, string tag)
        {
            _do.Add(() => _manager.Add(fragment, 0, tag));
            _undo.Insert(0, () => _manager.Remove(fragment));
            return this;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            return Replace(containerViewId, fragment, null);
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            _do.Add(() =>
            {
                var removed = _manager.InContainer(containerViewId).ToList();
                removed.ForEach(_manager.Remove);
                _manager.Add(fragment, containerViewId, tag);
                _undo.Insert(0, () =>
                {
                    _manager.Remove(fragment);
                    removed.ForEach(f => _manager.Add(f, containerViewId, f.Tag));
                });
            });
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            _do.Add(() => _manager.Remove(fragment));
            _undo.Insert(0, () => _manager.Add(fragment, fragment.Id, fragment.Tag));
            return this;
        }

        public FragmentTransaction AddToBackStack(string name)
        {
            _addToBackStack = true;
            return this;
        }

        public int Commit()
        {
            // The changes run at once, unlike Android, where Commit only schedules them to run
            // later on the main thread.
            _do.ForEach(a => a());
            if (_addToBackStack)
                _manager.PushBackStack(() => _undo.ToList().ForEach(a => a()));
            // This stub always returns 0, unlike Android, which returns the back stack entry's id
            // after AddToBackStack and a negative number otherwise.
            return 0;
        }
    }
}
