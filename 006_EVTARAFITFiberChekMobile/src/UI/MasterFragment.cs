using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace EVTARA.FIT.FiberChek.Mobile.UI
{
    /// <summary>
    /// The master pane of a MasterDetailActivity: the list of its pages, handed to the activity when made.
    /// </summary>
    public class MasterFragment : Fragment
    {
        readonly Action<ListView> _listCreated;

        public MasterFragment()
        {
        }

        public MasterFragment(Action<ListView> listCreated)
        {
            _listCreated = listCreated;
        }

        public ListView ListView { get; private set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.MasterFragment, container, false);
            ListView = view.FindViewById<ListView>(Resource.Id.masterList);
            _listCreated?.Invoke(ListView);
            return view;
        }
    }
}
