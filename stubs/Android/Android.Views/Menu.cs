// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System.Collections.Generic;
using System.Linq;

namespace Android.Views
{
    /// <summary>An activity's options menu: its items, each selected through the activity's OnOptionsItemSelected.</summary>
    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        private readonly Android.App.Activity _activity;

        internal readonly List<IMenuItem> Items = new List<IMenuItem>();

        public Menu(Android.App.Activity activity)
        {
            _activity = activity;
        }

        public IMenuItem FindItem(int id)
        {
            return Items.FirstOrDefault(i => i.ItemId == id);
        }

        public IMenuItem GetItem(int index)
        {
            return Items[index];
        }

        public int Size()
        {
            return Items.Count;
        }

        public bool PerformIdentifierAction(int id, int flags)
        {
            var item = FindItem(id);
            return item != null && _activity.OnOptionsItemSelected(item);
        }

        internal sealed class Item : Java.Lang.Object, IMenuItem
        {
            public int ItemId { get; set; }

            public string Title { get; private set; }

            public IMenuItem SetTitle(string title)
            {
                Title = title;
                return this;
            }
        }
    }
}
