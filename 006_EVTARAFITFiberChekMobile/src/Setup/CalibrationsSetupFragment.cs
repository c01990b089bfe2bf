/*
 * Shows a CalibrationsSetup model's active calibrations and lets the user reorder, add and remove
 * them. The up and down buttons are bound to the Chooser.MoveUp and Chooser.MoveDown commands. Add
 * and remove move items between the chooser's LeftItems and RightItems lists. OnCreateView wires
 * the buttons, OnStart loads the model and builds the list adapter, and OnDestroyView unhooks the
 * handlers and disposes the collected bindings. The add and remove buttons are enabled or disabled
 * by hand so the active count stays between one and MaxNumActiveCalibrations.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Mobile.UI;
using EVTARA.FIT.FiberChek.Mobile.Utils;
using EVTARA.FIT.FiberChek.Application.Inspection;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.FiberChek.Calibrations;

namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
	public class CalibrationsSetupFragment : SetupFragment
	{
		private ImageButton _upBtn, _downBtn;
		private Button _addBtn, _removeBtn;
		private ListView _calsListView;
		private SetupListViewAdapter<Calibration> _adapter;

		private CalibrationsSetup _model;

		/// <summary>
		/// Holds the bindings created in OnCreateView and OnStart so OnDestroyView can dispose them
		/// together.
		/// </summary>
		private List<IDisposable> _bindings;

		public CalibrationsSetupFragment(CalibrationsSetup model)
			: base(model)
		{
			_model = model;
			_bindings = new List<IDisposable>();
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.SetupCalibrationsLayout, container, false);

			_upBtn = view.FindViewById<ImageButton>(Resource.Id.upBtn);
			_downBtn = view.FindViewById<ImageButton>(Resource.Id.downBtn);
			_addBtn = view.FindViewById<Button>(Resource.Id.addBtn);
			_removeBtn = view.FindViewById<Button>(Resource.Id.removeBtn);

			_bindings.Add(new CommandBinding(_model, "Chooser.MoveUp", _upBtn, true));
			_bindings.Add(new CommandBinding(_model, "Chooser.MoveDown", _downBtn, true));

			_addBtn.Click += addBtn_Click;
			_removeBtn.Click += removeBtn_Click;

			view.FindViewById<TextView>(Resource.Id.activeCalsLabel).Text = "Active Optical Settings:".Localize();
			_addBtn.Text = "Add".Localize();
			_removeBtn.Text = "Remove".Localize();

			return view;
		}
				
		public override void OnStart()
		{
			base.OnStart();

			_model.Load();

			// OnDestroyView sets _calsListView to null, so the adapter and the selection binding
			// are built once for each created view, not on every restart.
			if (_calsListView == null)
			{
				_calsListView = View.FindViewById<ListView>(Resource.Id.activeListView);
				_adapter = new SetupListViewAdapter<Calibration>(Activity);
				_adapter.DataSource = _model.Chooser.RightItems;
				_adapter.ListView = _calsListView;

				_bindings.Add(new PropertyBinder(_model, "Chooser.RightSelectedItem", _adapter, "SelectedItem", PropertyBinderMode.TwoWayImmediate));
			}

			// Example: with MaxNumActiveCalibrations at 4 and four active items, adding is
			// disabled; with one active item, removing is disabled.
			if (_model.Chooser.RightItems.Count >= _model.MaxNumActiveCalibrations)
				_addBtn.Enabled = false;
			if (_model.Chooser.RightItems.Count < 2) // Must not be able to delete the last calibration remaining
				_removeBtn.Enabled = false;
		}

		private void addBtn_Click(object sender, EventArgs e)
		{
			// Built in the same order as the names, so the index the dialog returns picks the
			// matching calibration.
			Calibration[] cals = _model.Chooser.LeftItems.ToArray();
			string[] items = _model.Chooser.LeftItems.Select(c => c.Name).ToArray();
			Action<int> selectedAction = (int index) =>
				{
					// Counts are read before MoveRight runs, hence the minus one: with a maximum
					// of 4 and 3 active items, this add reaches 4 and disables the button.
					if (index >= 0 && _model.Chooser.RightItems.Count >= _model.MaxNumActiveCalibrations - 1)
						_addBtn.Enabled = false;
					if (index >= 0 && _model.Chooser.RightItems.Count >= 1) // Must not be able to delete the last calibration remaining
						_removeBtn.Enabled = true;

					if (index >= 0)
					{
						_model.Chooser.LeftSelectedItem = cals[index];
						_model.Chooser.MoveRight.Execute();
					}
				};

			new ItemSelectorDialog(items, -1, "Add Optical Setting".Localize(), Resource.Drawable.round_cal, "None available".Localize(), selectedAction).Show(this);
		}

		private void removeBtn_Click(object sender, EventArgs e)
		{
			// Also read before MoveLeft runs: with 2 active items, removing one leaves 1, so the
			// remove button is disabled.
			if (_model.Chooser.RightItems.Count <= _model.MaxNumActiveCalibrations)
				_addBtn.Enabled = true;
			if (_model.Chooser.RightItems.Count <= 2) // Must not be able to delete the last calibration remaining
				_removeBtn.Enabled = false;

			_model.Chooser.MoveLeft.Execute();
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();

			_addBtn.Click -= addBtn_Click;
			_removeBtn.Click -= removeBtn_Click;
			_adapter.ListView = null;
			_calsListView = null;
			foreach (IDisposable binding in _bindings)
			{
				binding.Dispose();
			}
		}
	}
}
