/*
 * A setup page for an OPM's general settings. It shows the threshold through a one-way binding and
 * manages the list of stored wavelengths. The model is reloaded on every start, and the list
 * adapter is created once per view over the model's StoredWavelengths. Add offers the default
 * wavelengths not yet stored, and edit replaces the selected entry with a typed value; both insert
 * at the first position whose value is not smaller, which keeps an ascending list in order. Remove
 * is disabled whenever fewer than two wavelengths remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Mobile.UI;
using EVTARA.FIT.FiberChek.Mobile.Utils;
using EVTARA.FIT.Applications;

namespace EVTARA.FIT.FiberChek.Mobile.Setup.OPM
{
    public class OPMGeneralSetupFragment : SetupFragment
    {
        private Button _addBtn;
        private Button _editBtn;
        private Button _removeBtn;
        private ListView _wavelengthsListView;
        /// <summary>
        /// Its SelectedItem of 0 is treated by the click handlers as "nothing selected".
        /// </summary>
        private SetupListViewAdapter<int> _adapter;

        private GeneralSetup _model;
        private List<IDisposable> _bindings;

        public OPMGeneralSetupFragment(GeneralSetup model)
            : base(model) 
        {
            _model = model;
            _bindings = new List<IDisposable>();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The view is inflated without a parent, so the root element's layout parameters are
            // not applied.
            var view = inflater.Inflate(Resource.Layout.opm_general_fragment, null);

            _addBtn = view.FindViewById<Button>(Resource.Id.addWavelengthBtn);
            _editBtn = view.FindViewById<Button>(Resource.Id.editWavelengthBtn);
            _removeBtn = view.FindViewById<Button>(Resource.Id.removeWavelengthBtn);

            if (_model != null)
            {
                // The property is named by string, so it must match the model's Threshold
                // property. OneWayToControl pushes model values into the text view only.
                _bindings.Add(new TextViewDoubleBinding(
                    _model,
                    "Threshold",
                    view.FindViewById<TextView>(Resource.Id.thresholdValueTxtView),
                    PropertyBinderMode.OneWayToControl, true));

            }

            _addBtn.Click += addBtn_Click;
            _editBtn.Click += editBtn_Click;
            _removeBtn.Click += removeBtn_Click;

            view.FindViewById<TextView>(Resource.Id.storedWavelengthsLabelTxtView).Text = "Stored Wavelengths".Localize() + ":";
            view.FindViewById<TextView>(Resource.Id.thresholdLabelTxtView).Text = "Threshold".Localize() + ":";

            _addBtn.Text = "Add".Localize();
            _editBtn.Text = "Edit".Localize();
            _removeBtn.Text = "Remove".Localize();

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // The model is reloaded on every start, before the list is set up or checked.
            _model.Load();

            // The adapter is built only once per view. OnDestroyView clears _wavelengthsListView,
            // so a recreated view gets a fresh adapter here.
            if (_wavelengthsListView == null)
            {
                _wavelengthsListView = View.FindViewById<ListView>(Resource.Id.wavelengthsListView);
                _adapter = new SetupListViewAdapter<int>(Activity);
                // The data source is the same collection that the click handlers change.
                _adapter.DataSource = _model.StoredWavelengths;
                _adapter.ListView = _wavelengthsListView;
            }

            // With zero or one wavelength stored, remove is disabled so the list cannot be emptied
            // through this button.
            if (_model.StoredWavelengths.Count < 2)
            {
                _removeBtn.Enabled = false;
            }
        }

        private void addBtn_Click (object sender, EventArgs e)
        {
            // Except drops wavelengths that are already stored and keeps the defaults' order.
            // Example: defaults {850, 1300, 1310, 1550} with stored {1310, 1550} offer 850 and
            // 1300.
            var unusedWavelengths = _model.DefaultWavelengths
                .Except(_model.StoredWavelengths)
                .ToArray();

            var items = new string[unusedWavelengths.Length];
            for (int i = 0; i < unusedWavelengths.Length; i++)
            {
                items[i] = unusedWavelengths[i].ToString();
            }

            // The index comes from the selection dialog. An out-of-range index, such as -1, adds
            // nothing, but the remove-button check below still runs.
            Action<int> op = index =>
            {
                if (index >= 0 && index < unusedWavelengths.Length)
                {
                    var newWavelength = unusedWavelengths[index];
                    // The new wavelength is added only if it lies within the model's allowable
                    // range.
                    if (newWavelength >= _model.MinAllowableWavelength
                        && newWavelength <= _model.MaxAllowableWavelength
                        && !_model.StoredWavelengths.Contains(newWavelength)) //try to prevent duplicates.
                    {
                        int i;
                        // Scans to the first stored value that is not smaller than the new one.
                        // Example: with {1310, 1550} and a new value of 1490, i stops at 1, giving
                        // {1310, 1490, 1550}.
                        for (i = 0; i < _model.StoredWavelengths.Count && newWavelength > _model.StoredWavelengths.ElementAt(i); i++);
                        _model.StoredWavelengths.Insert(i, newWavelength);
                    }
                }

                // Re-enables remove once two or more wavelengths are stored.
                if (_model.StoredWavelengths.Count > 1)
                {
                    _removeBtn.Enabled = true;
                }
            };

            var dialog = new ItemSelectorDialog(items, -1, "AddWavelength2".Localize(),
                Resource.Drawable.opm_wavelengths_add_screen_dialog_title, "None available".Localize(), op);

            dialog.Show(this);
        }

        private void editBtn_Click (object sender, EventArgs e)
        {
            var selectedWavelength = _adapter.SelectedItem;
            // Nothing happens unless a wavelength is selected.
            if (selectedWavelength != 0)
            {
                Action<int> op = newWavelength =>
                {
                    // The change is applied only for an in-range value that differs from the
                    // selected one; otherwise the list is left as it was.
                    if (newWavelength >= _model.MinAllowableWavelength
                        && newWavelength <= _model.MaxAllowableWavelength
                        && newWavelength != selectedWavelength)
                    {
                        // The old value is removed first, then the new one is placed by the same
                        // ascending scan used for add.
                        _model.StoredWavelengths.Remove(selectedWavelength);

                        int i;
                        for (i = 0; i < _model.StoredWavelengths.Count && newWavelength > _model.StoredWavelengths.ElementAt(i); i++) ;
                        _model.StoredWavelengths.Insert(i, newWavelength);
                    }
                };

                var dialog = new EditDialog(selectedWavelength, "Edit Wavelength".Localize(),
                    Resource.Drawable.opm_wavelengths_add_screen_dialog_title, op);

                dialog.Show(this);
            }
        }

        private void removeBtn_Click (object sender, EventArgs e)
        {
            var selectedWavelength = _adapter.SelectedItem;
            if (selectedWavelength != 0)
            {
                // The value is removed from both the model collection and the adapter.
                _model.StoredWavelengths.Remove(selectedWavelength);
                _adapter.Remove(selectedWavelength);

                if (_model.StoredWavelengths.Count < 2)
                {
                    _removeBtn.Enabled = false;
                }
            }
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            _addBtn.Click -= addBtn_Click;

            // Detaching the adapter and clearing the field lets the next OnStart build a new
            // adapter for the new view.
            _adapter.ListView = null;
            _wavelengthsListView = null;

            foreach (var binding in _bindings)
            {
                binding.Dispose();
            }
        }
    }
}
