// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using Android.Content;
using Android.Content.Res;
using Android.Util;

namespace Android.Views
{
    /// <summary>Adds the items of a menu file (menu/*.xml) to a menu.</summary>
    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context)
        {
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            foreach (var e in Resources.LoadXml(menuRes, "menu").Elements())
            {
                var attrs = new XmlAttributeSet(e);
                var item = new Menu.Item { ItemId = Resources.GetIdentifier(attrs["id"]) };
                item.SetTitle(attrs["title"]);
                ((Menu)menu).Items.Add(item);
            }
        }
    }
}
