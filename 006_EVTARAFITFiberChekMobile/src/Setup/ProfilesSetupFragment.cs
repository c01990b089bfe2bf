/*
 * Edits which inspection profiles are active, using the model's Chooser, which keeps available
 * profiles in LeftItems and active ones in RightItems. OnCreateView wires the up, down and remove
 * buttons to Chooser commands through CommandBinding objects. OnStart reloads the model and, once
 * per view, attaches a list adapter over RightItems whose selection is pushed into
 * Chooser.RightSelectedItem, so those commands act on the selected row. The add button opens a
 * picker over LeftItems and moves the chosen profile across. OnDestroyView detaches the adapter
 * and disposes every binding collected in _bindings.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Mobile.UI;
using EVTARA.FIT.FiberChek.Mobile.Utils;
using EVTARA.FIT.FiberChek.Profiles;
using System;
using System.Collections.Generic;
using System.Linq;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
    public class ProfilesSetupFragment : SetupFragment
    {
        private ImageButton _upBtn, _downBtn;

        private Button _addBtn, _removeBtn;

        private ListView _profilesListView;

        private SetupListViewAdapter<InspectionProfile> _adapter;

        private PCProfilesSetup _model;

        /// <summary>
        /// Collects each binding created in OnCreateView and OnStart so OnDestroyView can dispose
        /// them together.
        /// </summary>
        private List<IDisposable> _bindings;

        public ProfilesSetupFragment(PCProfilesSetup model) : base(model)
        {
            _model = model;
            _bindings = new List<IDisposable>();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.ProfilesSetup_layout, container, false);

            _upBtn = view.FindViewById<ImageButton>(Resource.Id.ProfilesSetup_upButton);
            _downBtn = view.FindViewById<ImageButton>(Resource.Id.ProfilesSetup_downButton);
            _addBtn = view.FindViewById<Button>(Resource.Id.ProfilesSetup_addProfileButton);
            _removeBtn = view.FindViewById<Button>(Resource.Id.ProfilesSetup_removeProfileButton);

            _bindings.Add(new CommandBinding(_model, "Chooser.MoveUp", _upBtn, true));

            _bindings.Add(new CommandBinding(_model, "Chooser.MoveDown", _downBtn, true));

            // The remove button runs MoveLeft, which takes the selected active profile back to the
            // available side.
            _bindings.Add(new CommandBinding(_model, "Chooser.MoveLeft", _removeBtn, true));

            _addBtn.Click += addBtn_Click;


            view.FindViewById<TextView>(Resource.Id.ProfilesSetup_activeProfilesHeader).Text = "Active Profiles:".Localize();
            _addBtn.Text = "Add".Localize();
            _removeBtn.Text = "Remove".Localize();

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            // The model is reloaded on every start, so the list reflects its current contents each
            // time the fragment becomes visible.
            _model.Load();

            // _profilesListView is cleared in OnDestroyView, so this block runs once per created
            // view. OnStart comes after OnCreateView, so View is already set here.
            if (_profilesListView == null)
            {
                _profilesListView = View.FindViewById<ListView>(Resource.Id.ProfilesSetup_activeProfilesList);


                _adapter = new SetupListViewAdapter<InspectionProfile>(Activity);
                _adapter.DataSource = _model.Chooser.RightItems;
                _adapter.ListView = _profilesListView;

                // OneWayToSource: selecting a row in the adapter writes Chooser.RightSelectedItem,
                // and changes in the model are not pushed back to the list.
                _bindings.Add(new PropertyBinder(_model, "Chooser.RightSelectedItem", _adapter, "SelectedItem",
                    PropertyBinderMode.OneWayToSource, null, null, null, ThreadMarshallerService.GetThreadMarshaller()));
            }


        }

        /// <summary>
        /// The arrays are taken at click time, so the index the dialog returns lines up with the
        /// profile shown at that position, even if LeftItems changes later.
        /// </summary>
        private void addBtn_Click(object sender, EventArgs e)
        {
            var profiles = _model.Chooser.LeftItems.ToArray();
            var names = _model.Chooser.LeftItems.Select(p => p.Name).ToArray();
            Action<int> addProfileAction = index =>
            {
                // A negative index means no item was picked. The dialog opens with index -1
                // selected, so that case does nothing.
                if (index >= 0)
                {
                    // MoveRight acts on LeftSelectedItem, so the selection must be set before the
                    // command runs.
                    _model.Chooser.LeftSelectedItem = profiles[index];
                    _model.Chooser.MoveRight.Execute();
                }
            };

            var dlg = new ItemSelectorDialog(names: names, selItemIndex: -1, title: "Add Profile".Localize(), iconResId: Resource.Drawable.ic_action_profiles,
                noItemsError: "None available".Localize(), itemSelectedAction: addProfileAction);
            dlg.Show(this);
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            _addBtn.Click -= addBtn_Click;


            // The adapter is detached from the destroyed list view, and the field is cleared so
            // the next OnStart builds a fresh adapter against the new view.
            _adapter.ListView = null;
            _profilesListView = null;

            _bindings.ForEach(b => b.Dispose());

        }



    }
}
