using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace EVTARA.FIT.FiberChek.Mobile.UI
{
    /// <summary>
    /// A list of pages (the master) and the page picked from it (the details). On a phone the details take the
    /// master's place and the back key returns to the list; on a tablet (two panes) they are shown beside it.
    /// A recreated activity (language change) takes over its previous instance's state through OnRecreate. The list's
    /// pages are made in OnCreate, before a derived activity loads its model.
    /// </summary>
    public abstract class MasterDetailActivity : ToolbarActivity
    {
        protected BusyOverlay _busyOverlay;
        protected int _selectedIndex = -1;
        IFCMListViewAdapter _adapter;

        protected MasterFragment MasterFragment { get; private set; }

        protected Fragment CurrentDetailsFragment { get; private set; }

        protected bool IsTwoPane
        {
            get { return !Resources.GetBoolean(Resource.Boolean.IsPhone); }
        }

        protected bool IsShowingDetails
        {
            get { return CurrentDetailsFragment != null; }
        }

        protected abstract IFCMListViewAdapter CreateAdapter();

        protected abstract string GetTagForIndex(int index);

        protected abstract Fragment NewFragmentForIndex(int index);

        protected override View LoadContentView()
        {
            return LayoutInflater.Inflate(Resource.Layout.MasterDetail, null);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _busyOverlay = FindViewById<BusyOverlay>(Resource.Id.busyOverlay);
            var previous = LastNonConfigurationInstance as MasterDetailActivity;
            if (previous != null)
                OnRecreate(previous);
            _adapter = CreateAdapter();
            MasterFragment = new MasterFragment(OnMasterListCreated);
            FragmentManager.BeginTransaction().Replace(Resource.Id.masterHolder, MasterFragment).Commit();
        }

        public override Java.Lang.Object OnRetainNonConfigurationInstance()
        {
            return this;
        }

        protected virtual void OnRecreate(MasterDetailActivity previousInstance)
        {
            _selectedIndex = previousInstance._selectedIndex;
        }

        void OnMasterListCreated(ListView listView)
        {
            listView.ChoiceMode = ChoiceMode.Single;
            _adapter.ListView = listView;
            listView.ItemClick += (s, e) => DoShowDetails(e.Position);
            if (_selectedIndex >= 0)
                UIApp.BeginInvokeOnUIThread(() => DoShowDetails(_selectedIndex));
        }

        protected virtual void DoShowDetails(int index)
        {
            _selectedIndex = index;
            var fragment = NewFragmentForIndex(index);
            var transaction = FragmentManager.BeginTransaction();
            if (IsTwoPane)
                transaction.Replace(Resource.Id.detailsHolder, fragment, GetTagForIndex(index));
            else
            {
                transaction.Replace(Resource.Id.masterHolder, fragment, GetTagForIndex(index));
                if (!IsShowingDetails)
                    transaction.AddToBackStack(null);
            }
            transaction.Commit();
            CurrentDetailsFragment = fragment;
            OnDetailsShown(index);
        }

        protected virtual void OnDetailsShown(int index)
        {
        }

        public override void OnBackPressed()
        {
            if (!IsTwoPane && IsShowingDetails)
            {
                _selectedIndex = -1;
                CurrentDetailsFragment = null;
                FragmentManager.PopBackStackImmediate();
            }
            else
                base.OnBackPressed();
        }
    }
}
