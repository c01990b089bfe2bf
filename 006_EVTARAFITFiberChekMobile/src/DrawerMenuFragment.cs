/*
 * Navigation drawer content: a fragment showing a devices list, a settings button and a fixed
 * menu, plus the adapter and item type that drive the menu. OnCreateView wires every control. Each
 * of the three handlers raises ActionPerformed so the host learns the user did something, and menu
 * clicks then run the chosen MenuItem's Action through the adapter. The devices list gets its
 * IDeviceManager2 from the application container when the view is built and loses it in
 * OnDestroyView, so that pairing follows the view's lifetime rather than the fragment's.
 */
using System;
using System.Collections.Generic;

using Android.OS;
using Android.Content;
using Android.Views;
using Android.Widget;

using Unity;

using EVTARA.FIT.FiberChek.Mobile.UI;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Mobile.StrataSync;

namespace EVTARA.FIT.FiberChek.Mobile
{
    public class DrawerMenuFragment : Android.App.Fragment
    {
        private DevicesListView devicesListView;
        /// <summary>
        /// Raised with the fragment as sender after a settings click, a devices list action or any
        /// menu item click; it carries no data.
        /// </summary>
        public event EventHandler ActionPerformed;
        
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
            var view = inflater.Inflate(Resource.Layout.FragmentDrawerMenu, container, false);

            view.FindViewById<TextView>(Resource.Id.textView).Text = LocalizationExtensions.Localize("Devices");
            view.FindViewById<Button>(Resource.Id.fcmSettingsBtn).Click += fcmSettingsBtn_Click;

            this.devicesListView = view.FindViewById<DevicesListView>(Resource.Id.devicesListView);
            // Resolved on every view creation, matching the cleanup in OnDestroyView that clears
            // it before the list view is disposed.
            this.devicesListView.DeviceManager = Application.Current.Container.Resolve<IDeviceManager2>();
            this.devicesListView.ActionPerformed += devicesListView_ActionPerformed;

            var listView = view.FindViewById<ListView>(Resource.Id.menuItemsList);
            listView.DividerHeight = 0;
            listView.ItemClick += menuItemsList_ItemClick;

            var adapter = new DrawerMenuItemListAdapter(this.Activity);
            // Assigning ListView last hands the configured list to the adapter, which then
            // receives its item clicks through OnListViewItemClick.
            adapter.DataSource = GetMenuItems();
            adapter.ListView = listView;

			return view;
		}

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Detaching the manager before disposal means the devices list no longer holds it once
            // the view is gone. A later OnCreateView builds a new list and resolves the manager
            // again.
            this.devicesListView.DeviceManager = null;
            this.devicesListView.Dispose();
        }

        void fcmSettingsBtn_Click(object sender, EventArgs e)
        {
            // Raised before the setup activity starts, so listeners see the action first.
            if (this.ActionPerformed != null)
                this.ActionPerformed(this, EventArgs.Empty);
            
            // Display Setup page
            StartActivity(new Intent(this.Activity, typeof(Setup.SoftwareSetupActivity)));
        }

        void devicesListView_ActionPerformed(object sender, EventArgs e)
        {
            if (this.ActionPerformed != null)
                this.ActionPerformed(this, EventArgs.Empty);
        }

        void menuItemsList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (this.ActionPerformed != null)
                this.ActionPerformed(this, EventArgs.Empty);
        }

        /// <summary>
        /// The order here is the order shown in the drawer, and each entry pairs localized text and
        /// an icon with the method it runs. The About entry adds its ellipsis after localization,
        /// so that key's translation does not include one.
        /// </summary>
        IList<MenuItem> GetMenuItems()
        {
            return new List<MenuItem>
            {
                new MenuItem(LocalizationExtensions.Localize("View Archives..."), Resource.Drawable.icon_list, ShowArchiveView),
                new MenuItem((LocalizationExtensions.Localize("Main Window/About") + "..."), Resource.Drawable.about_icon_small, ShowAboutBox),
                new MenuItem(LocalizationExtensions.Localize("Sync with StrataSync..."), Resource.Drawable.icon_clouds, RunStrataSync),
            };
        }

        void ShowArchiveView()
        {

            var intent = new Intent(this.Activity, typeof(ArchiveView.ArchiveActivity));
            // NewTask starts the archive activity as the root of a new task.
            intent.AddFlags(ActivityFlags.NewTask);
            StartActivity(intent);
        }

        void ShowAboutBox()
        {
            var AboutVersion = FCProEnvironment.BuildVersionName;

            // The body is the localized about text, a line break, then the version line formatted
            // from the build version name. The box offers OK only, and its task is not awaited.
            var FCMAbout = LocalizationExtensions.Localize("AboutFCM.Droid_Text") + System.Environment.NewLine + LocalizationExtensions.Localize("AboutVersion", AboutVersion);
            UIApp.Current.ShowMessageBoxAsync(FCMAbout, LocalizationExtensions.Localize("About FiberChekMOBILE"), Applications.MessageBoxResponse.OK);
        }

        void RunStrataSync()
        {
            // The runner is resolved from the container on each click and given this fragment.
            Application.Current.Container.Resolve<StrataSyncUIRunner>().SyncAll(this);
        }
    }

    /// <summary>
    /// Adapter for the drawer menu. Rows use the ListRowDrawerMenuItem layout, with the text taken
    /// from MenuItem.Text and the icon from ImageResId.
    /// </summary>
    public class DrawerMenuItemListAdapter : FCMListViewAdapter<MenuItem>
    {
        public DrawerMenuItemListAdapter(Context c)
            : base(c, Resource.Layout.ListRowDrawerMenuItem, Resource.Id.text, null)
        {
            this.DisplayStringFunc = mi => mi.Text;
        }

        protected override void OnListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var mi = this.GetItem(e.Position);
            // A click does nothing for an item built without an action or a position with no item.
            if (mi != null && mi.Action != null)
                mi.Action();
            
        }

        public override View GetView (int position, View convertView, ViewGroup parent)
        {
            // The base row already has its text set, so only the icon is added here. It is set on
            // every call, so a recycled row never keeps another item's icon.
            var row = base.GetView(position, convertView, parent);
            var imageView = row.FindViewById<ImageView>(Resource.Id.image);
            var mi = this.GetItem(position);
            imageView.SetImageResource(mi.ImageResId);
            return row;
        }
    }
    /// <summary>
    /// Menu entry that cannot change after construction; the image id defaults to 0 and the action
    /// to null.
    /// </summary>
    public class MenuItem
    {
        public MenuItem(String text, int imageResId = 0, Action action = null)
        {
            this.Text = text;
            this.ImageResId = imageResId;
            this.Action = action;
        }
        

        public String Text { get; private set; }
        public int ImageResId { get; private set; }
        public Action Action { get; private set; }
    }
}
