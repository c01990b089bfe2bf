// Stand-in for the Android host: the program that does Android's part for the app (see Host).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace AndroidHost
{
    /// <summary>
    /// The screen as the host prints it: the activity (and the orientation it asks for) or the dialog over it, its
    /// options menu, then each visible view,
    /// indented under the views that hold it: row number in a list, id name (the app's Resource.Id field, or android:Name),
    /// type, "text" and state. A layout without an id is not printed, its views are; a closed drawer's views are hidden.
    /// The host's touches find a visible view by its id name.
    /// </summary>
    internal sealed class Screen
    {
        private readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        private readonly Dictionary<int, string> _names = new Dictionary<int, string>();

        public Screen(Type resource)
        {
            AddIds(typeof(Android.Resource), "android:");
            AddIds(resource, "");
        }

        private void AddIds(Type resource, string prefix)
        {
            foreach (var field in resource.GetNestedType("Id").GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
            {
                var id = (int)field.GetValue(null);
                _ids[prefix + field.Name] = id;
                _names[id] = prefix + field.Name;
            }
        }

        /// <summary>The id of an id name; 0 for none.</summary>
        public int IdOf(string name)
        {
            int id;
            return _ids.TryGetValue(name, out id) ? id : 0;
        }

        /// <summary>The visible view of that id name (or, without an id, of that type), the nth one (in row n of a list) when several have it.</summary>
        public View Find(View root, string name, int n = 0)
        {
            int id = IdOf(name);
            return Visible(root, 0).Select(v => v.Key).Where(v => id != 0 ? v.Id == id : v.Id == 0 && v.GetType().Name == name).ElementAtOrDefault(n);
        }

        public static IAdapter AdapterOf(View view)
        {
            return (IAdapter)(view as AbsListView)?.Adapter ?? (view as Spinner)?.Adapter;
        }

        public static int RowCount(View view)
        {
            return view is AdapterView ? ((AdapterView)view).ChildCount : 0;
        }

        public void Print(Activity activity, Dialog dialog)
        {
            Console.WriteLine(dialog == null
                ? "== " + activity.GetType().Name + Quote(activity.Title) + Orientation(activity) + " =="
                : "== dialog " + dialog.GetType().Name + Quote(dialog.Title) + " over " + activity.GetType().Name + " ==");
            var menu = activity.OptionsMenu;
            if (dialog == null && menu != null && menu.Size() > 0)
                Console.WriteLine("menu: " + string.Join(", ", Enumerable.Range(0, menu.Size()).Select(i => menu.GetItem(i)).Select(i => Name(i.ItemId) + Quote(i.Title))));
            foreach (var v in Visible((dialog != null ? dialog.Window : activity.Window).DecorView, 0))
                Console.WriteLine(new string(' ', 2 * v.Value) + Line(v.Key));
            Console.WriteLine();
        }

        /// <summary>The visible views under the root (not the root), each with its depth among the printed ones.</summary>
        private static IEnumerable<KeyValuePair<View, int>> Visible(View root, int depth)
        {
            var group = root as ViewGroup;
            if (group == null)
                yield break;
            var drawer = group as DrawerLayout;
            int count = drawer != null && !drawer.IsDrawerOpen((int)GravityFlags.Left) ? 1 : group.ChildCount;
            for (int i = 0; i < count; i++)
            {
                var child = group.GetChildAt(i);
                if (child.Visibility != ViewStates.Visible)
                    continue;
                bool printed = child.Id != 0 || !(child is ViewGroup) || group is AdapterView || child.HasOnClickListeners;
                if (printed)
                    yield return new KeyValuePair<View, int>(child, depth);
                foreach (var v in Visible(child, printed ? depth + 1 : depth))
                    yield return v;
            }
        }

        private string Name(int id)
        {
            string name;
            return _names.TryGetValue(id, out name) ? name : "#" + id.ToString("x");
        }

        /// <summary>The orientation the activity asks the display for, when it asks for one.</summary>
        private static string Orientation(Activity activity)
        {
            return activity.RequestedOrientation == Android.Content.PM.ScreenOrientation.Unspecified ? "" : " (" + activity.RequestedOrientation + ")";
        }

        private static string Quote(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "";
            text = text.Replace("\r", "").Replace('\n', ' ');
            return " \"" + (text.Length > 70 ? text.Substring(0, 70) + "..." : text) + "\"";
        }

        private string Line(View view)
        {
            var parts = new List<string>();
            var list = view.Parent as AdapterView;
            int row = list == null ? -1 : Enumerable.Range(0, list.ChildCount).First(i => list.GetChildAt(i) == view);
            if (list != null)
                parts.Add("row " + row + ":");
            if (view.Id != 0)
                parts.Add(Name(view.Id));
            parts.Add(view.GetType().Name + Quote(view is TextView ? ((TextView)view).Text : view is Toolbar ? ((Toolbar)view).Title : null));
            var text = view as TextView;
            if (text != null && text.Text.Length == 0 && text.Hint != null)
                parts.Add("hint" + Quote(text.Hint));
            if (!view.Enabled)
                parts.Add("disabled");
            if (view is CompoundButton)
                parts.Add(((CompoundButton)view).Checked ? "checked" : "unchecked");
            if (view.Activated)
                parts.Add("activated");
            if (list is AbsListView && ((AbsListView)list).CheckedItemPositions != null && ((AbsListView)list).CheckedItemPositions.Get(row))
                parts.Add("checked");
            if (view is AdapterView)
                parts.Add(RowCount(view) + " rows");
            if (view is Spinner && ((Spinner)view).SelectedItemPosition >= 0)
                parts.Add("selected row " + ((Spinner)view).SelectedItemPosition);
            if (view is ProgressBar)
                parts.Add("progress " + ((ProgressBar)view).Progress + "/" + ((ProgressBar)view).Max);
            if (view is DrawerLayout)
                parts.Add(((DrawerLayout)view).IsDrawerOpen((int)GravityFlags.Left) ? "drawer open" : "drawer closed");
            return string.Join(" ", parts);
        }
    }
}
