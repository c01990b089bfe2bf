/*
 * Lists the files under the reporting folder as a checkable list and lets the user select, delete
 * or share them, or open one from its info button. The first OnResume with no list yet scans the
 * folder on a worker thread, wraps each file in an ArtifactListItem, then switches to the UI
 * thread to build ArtifactListViewAdapter and hide the busy overlay. The _artifactList collection
 * is shared state: checked ListView positions are mapped back to it by index, and deletions remove
 * items from it. Each item carries its FileInfo in Data, which delete, share and the info button
 * read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using IMenuItem = Android.Views.IMenuItem;

using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Communication;
using EVTARA.FIT.DotNetCommons.Droid;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Logging;
using EVTARA.FIT.FiberChek.Mobile.UI;

using Unity;
using EVTARA.FIT.FiberChek.NEW.Settings;

using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Mobile.ArchiveView
{
    /// <summary>
    /// Handling orientation and screen-size changes here keeps Android from recreating the activity
    /// on rotation, so the loaded list and checked rows are kept.
    /// </summary>
    [Activity(
        ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation |
          global::Android.Content.PM.ConfigChanges.ScreenLayout |
          global::Android.Content.PM.ConfigChanges.ScreenSize)]
    public class ArchiveActivity : ToolbarActivity
    {
       private EVTARA.FIT.Logging.ILogger Logger = EVTARA.FIT.Logging.LoggingService.GetLogger(typeof(ArchiveActivity));
       
       /// <summary>
       /// Resolved from the container on every scan in GetArtifactList; its Folder is the root that
       /// gets searched.
       /// </summary>
       private IReporting _reportingSettings;

        /// <summary>
        /// Null means the scan has not yet finished; OnResume uses that to decide whether to start
        /// a scan. It is assigned on a worker thread.
        /// </summary>
        private ObservableCollection<ArtifactListItem> _artifactList;
        private IFCMListViewAdapter _itemsAdapter;

        private ListView _listView;

        private BusyOverlay _busyOverlay;

        protected override View LoadContentView()
        {
            return LayoutInflater.Inflate(Resource.Layout.archive_activity, null);
        }

        /// <summary>
        /// The overlay shown here stays up until OnArtifactListCreated hides it after the scan.
        /// </summary>
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
            Toolbar.NavigationClick += toolbar_NavigationClick;

            _listView = FindViewById<ListView>(Resource.Id.ListView);
            _busyOverlay = FindViewById<BusyOverlay>(Resource.Id.BusyOverlay);

            _busyOverlay.StatusText = "Loading...".Localize();
            _busyOverlay.Show();

            Title = "Archives".Localize();
        }

        private void toolbar_NavigationClick(object sender, Android.Support.V7.Widget.Toolbar.NavigationClickEventArgs e)
        {
            Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (_artifactList == null)
            {
                // The recursive file scan runs off the UI thread, and the adapter work is posted
                // back with RunOnUiThread because views may only be touched on the UI thread.
                ThreadPoolHelper.Enqueue(() =>
                {
                    _artifactList = CreateArtifactList();
                    RunOnUiThread(OnArtifactListCreated);
                });
            }
        }

        private void OnArtifactListCreated()
        {
            // The adapter wraps the same collection instance that GetListItems and
            // DoDeleteSelected index into and remove from.
            _itemsAdapter = new ArtifactListViewAdapter(this, _artifactList) { ListView = _listView };

            _busyOverlay.Hide();

            // Analytics errors are swallowed so tracking cannot break the screen; with 12 files
            // the "count" value sent is "12".
            try
            {
                ActivityMonitor.Instance.TrackEvent("Archives View", "View", new Dictionary<string, string>() { { "count", _artifactList.Count.ToInvariantString() } });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each file becomes one item with its name as text, the document icon and no action; the
        /// FileInfo itself is kept as Data.
        /// </summary>
        private ObservableCollection<ArtifactListItem> CreateArtifactList()
        {
            var list = new ObservableCollection<ArtifactListItem>();

            foreach (var fi in GetArtifactList())
                list.Add(new ArtifactListItem(fi, fi.Name, Resource.Drawable.document, null));

            return list;
        }

        /// <summary>
        /// Returns an empty list when the folder does not exist.
        /// </summary>
        private IList<FileInfo> GetArtifactList()
        {
            Logger.Debug("Getting artifact list...");

            List<FileInfo> list = new List<FileInfo>();


            var container = Mobile.Application.Current.Container;
            _reportingSettings = container.Resolve<EVTARA.FIT.FiberChek.NEW.Settings.IReporting>();

            if (Directory.Exists(_reportingSettings.Folder))
            {
                var files = new DirectoryInfo(_reportingSettings.Folder).EnumerateFiles("*", SearchOption.AllDirectories);
                
                // Only the immediate parent folder name is compared, case-sensitively:
                // Folder/StrataSync/a.txt is skipped, but Folder/StrataSync/sub/b.txt is kept
                // because its parent is "sub".
                foreach (FileInfo fi in files) {
                    // Exclude files that are in the StrataSync folder or
                    // that start with a period.  Those files won't be displayed to the
                    // user
                    if ((fi.Directory.Name != "StrataSync") && (!fi.Name.StartsWith("."))) {
                        list.Add(fi);
                    }
                }
            }

            Logger.Debug("Done getting artifact list.");

            return list;
        }

        /// <summary>
        /// Titles are replaced with localized strings after inflating the menu resource.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.archive, menu);

            menu.FindItem(Resource.Id.ArchiveMenu_SelectAll).SetTitle("Select All".Localize());
            menu.FindItem(Resource.Id.ArchiveMenu_SelectNone).SetTitle("Select None".Localize());
            menu.FindItem(Resource.Id.ArchiveMenu_DeleteSelected).SetTitle("Delete Selected".Localize());
            menu.FindItem(Resource.Id.ArchiveMenu_ShareSelected).SetTitle("Share Selected".Localize());


            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Returns true for the four archive actions so they count as handled; other items go to
        /// the base class.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.ArchiveMenu_SelectAll:
                    SelectAll();
                    return true;

                case Resource.Id.ArchiveMenu_SelectNone:
                    DeselectAll();
                    return true;

                case Resource.Id.ArchiveMenu_DeleteSelected:
                    DeleteSelected();
                    return true;

                case Resource.Id.ArchiveMenu_ShareSelected:
                    ShareSelected();
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        private void SelectAll()
        {
            // Checks every row by position, using the ListView's row count.
            for (int i = 0; i < _listView.Count; i++)
                _listView.SetItemChecked(i, true);
        }

        private void DeselectAll()
        {
            for (int i = 0; i < _listView.Count; i++)
                _listView.SetItemChecked(i, false);

            // Clearing choices after unchecking empties the checked-position array, so later
            // lookups start from nothing.
            _listView.ClearChoices();
        }

        /// <summary>
        /// The selection is captured before the prompt; files are deleted only if the user answers
        /// Yes in the callback.
        /// </summary>
        private void DeleteSelected()
        {
            var sparseBoolArray = _listView.CheckedItemPositions;

            var listItems = GetListItems(sparseBoolArray);

            if (listItems.Count > 0)
            {
                var msg = "DeleteItemsConfirmation".Localize();

                UIApp.Current.ShowMessageBoxAsync(msg,
                    "",
                    MessageBoxResponse.Yes | MessageBoxResponse.No, 
                    (r)=>
                    {
                        if (r == MessageBoxResponse.Yes)
                            DoDeleteSelected(listItems);
                    });
            }
            else
            {
                DisplayNoItemsSelectedAlert();
            }
        }
        private void DoDeleteSelected(Dictionary<int, ArtifactListItem> listItems)
        {
            // FileInfo.Delete does nothing for a file that no longer exists; if a Delete throws,
            // the loop stops and earlier files stay deleted and removed.
            foreach (var li in listItems.Values)
            {
                // Delete the file
                (li.Data as FileInfo).Delete();

                // Remove the list item
                _artifactList.Remove(li);
            }

            // Positions shift after removal, so the old checked positions would point at different
            // items; clearing them avoids that.
            _listView.ClearChoices();

            try
            {
                ActivityMonitor.Instance.TrackEvent("Archives View", "Delete Item", new Dictionary<string, string>() { { "count", listItems.Count.ToInvariantString() } });
            }
            catch
            {
            }
        }

        private void ShareSelected()
        {
            var sparseBoolArray = _listView.CheckedItemPositions;

            var listItems = GetListItems(sparseBoolArray);

            if (listItems.Count > 0)
            {
                Intent intentShareFile = new Intent(Intent.ActionSendMultiple);


                List<IParcelable> uris = new List<IParcelable>();

                foreach (ArtifactListItem artifact in listItems.Values)
                {
                    var file = (artifact.Data as FileInfo);
                    var uri = Android.Net.Uri.Parse("file://" + file.FullName);

                    uris.Add(uri);

                    var ext = Path.GetExtension(file.FullName).ToLowerInvariant();

                    if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
                        intentShareFile.SetType("image/*");
                    else
                        intentShareFile.SetType("text/*");
                }

                intentShareFile.PutParcelableArrayListExtra(Intent.ExtraStream, uris);


                StartActivity(intentShareFile);

                try
                {
                    ActivityMonitor.Instance.TrackEvent("Archives View", "Share Item", new Dictionary<string, string>() { { "count", uris.Count.ToInvariantString() } });
                }
                catch
                {
                }
            }
            else
            {
                DisplayNoItemsSelectedAlert();
            }
        }

        /// <summary>
        /// Returns checked items keyed by their position; a null or empty array yields an empty
        /// dictionary. Entries marked false and positions at or past the list count are skipped;
        /// with 4 items and entries {0:true, 3:false, 5:true} only position 0 is returned.
        /// </summary>
        private Dictionary<int, ArtifactListItem> GetListItems(SparseBooleanArray checkedPositions)
        {
            Dictionary<int, ArtifactListItem> selectedItems = new Dictionary<int, ArtifactListItem>();

            if (checkedPositions != null && checkedPositions.Size() > 0)
            {
                for (int i = 0; i < checkedPositions.Size(); i++)
                {
                    var position = checkedPositions.KeyAt(i);

                    if (checkedPositions.ValueAt(i) && position < _artifactList.Count)
                        selectedItems.Add(position, _artifactList[position]);
                }

                // When the array held only false or out-of-range entries, choices are cleared so
                // they do not linger.
                if (selectedItems.Count == 0)
                    _listView.ClearChoices();
            }

            return selectedItems;
        }

        private void DisplayNoItemsSelectedAlert()
        {
            Toast.MakeText(this, "No items selected".Localize(), ToastLength.Short).Show();
        }


    }

    /// <summary>
    /// Rows use the artifact_item layout, and each row's Text view shows the item's Text.
    /// </summary>
    public class ArtifactListViewAdapter : FCMListViewAdapter<ArtifactListItem>
    {
        public ArtifactListViewAdapter(Context c, ObservableCollection<ArtifactListItem> dataSource)
            : base(c, Resource.Layout.artifact_item, Resource.Id.Text, dataSource)
        {
            DataSource = dataSource;

            DisplayStringFunc = (mi) => { return mi.Text;  };
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = base.GetView(position, convertView, parent);

            var imgView = view.FindViewById<ImageView>(Resource.Id.Image);
            var menuItem = GetItem(position);

            // An ImageResId of 0 or less leaves the row's image view untouched.
            if (menuItem.ImageResId > 0)
                imgView.SetImageResource(menuItem.ImageResId);

            var infoBtn = view.FindViewById<Button>(Resource.Id.InfoButton);

            // The tag is rewritten on every call, recycled rows included, while the click handler
            // is attached only to newly inflated rows. A reused button therefore keeps one handler
            // that reads whichever item the row now shows.
            infoBtn.Tag = new ObjectWrapper(menuItem);

            // Prevent event handler from being added twice
            if (convertView == null)
                infoBtn.Click += infoBtn_Click;

            return view;
        }

        /// <summary>
        /// Unwraps the tag to the item's FileInfo and opens its full path; a null anywhere along
        /// the way does nothing.
        /// </summary>
        private void infoBtn_Click(object sender, EventArgs e)
        {
            var btn = sender as View;

            if (btn != null)
            {
                var holder = (btn.Tag as ObjectWrapper);

                if (holder != null)
                {
                    var artifactItem = holder.Item as ArtifactListItem;

                    if (artifactItem != null)
                    {
                        var file = (artifactItem.Data as FileInfo);

                        if (file != null)
                            UIApp.Current.Show(file.FullName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A menu item that also holds an arbitrary Data object, set once in the constructor; in this
    /// activity it is always the listed FileInfo.
    /// </summary>
    public class ArtifactListItem : MenuItem
    {
        public ArtifactListItem(object data, string text, int imageResId, Action action)
            : base(text, imageResId, action)
        {
            this.Data = data;
        }

        public object Data { get; private set; }
    }
}
