/*
 * Shows and edits report settings: a list of the fields in the report, Add and Remove buttons that
 * move fields between the model's left list (offered for adding) and right list (in the report),
 * and a checkbox for showing the report after archiving. The list's selection is bound two-way to
 * the model's right-side selection, and the model's change event decides whether Remove is
 * enabled. Handlers and bindings attached in OnCreateView are detached in OnDestroyView, because
 * the retained fragment builds a new view each time.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Mobile.UI;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications;



namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
	public class ReportOptionsFragment : SetupFragment
	{
		/// <summary>
		/// Its FieldChooser holds both field lists and the selections that MoveRight and MoveLeft
		/// act on.
		/// </summary>
		ReportOptionsSetup _model;
		/// <summary>
		/// Filled in OnCreateView and disposed in OnDestroyView.
		/// </summary>
		List<IDisposable> _bindings;
		SetupListViewAdapter<InfoField> _fieldAdapter;
		Button _addBtn, _removeBtn;
		string _fiberID;
		CheckBox _displayReportChkBx;

		public ReportOptionsFragment(ReportOptionsSetup model)
		:base(model)
		{
			_model = model;
			_bindings = new List<IDisposable>();
			_fiberID = "Fiber ID".Localize();

		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.ReportOptionsSetup, container, false);

			_addBtn = view.FindViewById<Button>(Resource.Id.addBtn);
			_removeBtn = view.FindViewById<Button>(Resource.Id.removeBtn);
			_displayReportChkBx = view.FindViewById<CheckBox>(Resource.Id.displayReportChkBx);

			_fieldAdapter = new SetupListViewAdapter<InfoField>(Activity);
			_fieldAdapter.DisplayStringFunc = f => f.Name.Localize();
			_fieldAdapter.DataSource = _model.FieldChooser.RightItems;
			_fieldAdapter.ListView = view.FindViewById<ListView>(Resource.Id.reportFieldsListView);
			// Two-way: tapping a row sets the model's right selection, and a selection set in the
			// model shows in the list. The PropertyChanged handler below reacts to that same
			// property.
			_bindings.Add(new PropertyBinder(_model, "FieldChooser.RightSelectedItem", _fieldAdapter, "SelectedItem", PropertyBinderMode.TwoWayImmediate));

			_addBtn.Click += addBtn_Click;
			_removeBtn.Click += removeBtn_Click;
			// Stays disabled until a RightSelectedItem change arrives, so Remove can't fire with
			// no selection.
			_removeBtn.Enabled = false;
			_model.FieldChooser.PropertyChanged += fieldChooser_PropertyChanged;
			// Any setting other than Never shows as checked.
			_displayReportChkBx.Checked = _model.Settings.DisplayAfterArchive != ReportDisplay.Never;
			_displayReportChkBx.CheckedChange += displayReportChkBx_CheckedChange;

			view.FindViewById<TextView>(Resource.Id.reportFieldsLabel).Text = "Report Fields:".Localize();
			_addBtn.Text = "Add".Localize();
			_removeBtn.Text = "Remove".Localize();
			_displayReportChkBx.Text = "Display report after archiving".Localize();

			return view;
		}

		private void addBtn_Click (object sender, EventArgs e)
		{
			// Copied to an array first, so the index the dialog returns still points at the same
			// field when the callback runs.
			var fields = _model.FieldChooser.LeftItems.ToArray();
			var fieldsAvailable = fields.Select(f => f.Name.Localize()).ToArray();
			System.Action<int> onSelected = 
				(int index) => {
					// Negative indexes are ignored. Otherwise the picked field becomes the left
					// selection, which MoveRight then moves into the report list.
					if (index >= 0) {
						_model.FieldChooser.LeftSelectedItem = fields[index];
						_model.FieldChooser.MoveRight.Execute();
					}
				};
			ItemSelectorDialog dlg = new ItemSelectorDialog(fieldsAvailable, -1, "Add Field".Localize(),
				0, "None available".Localize(), onSelected);
			dlg.Show(this);
		}

		private void removeBtn_Click (object sender, EventArgs e)
		{
			// MoveLeft takes no argument, so it works on the model's right selection, which the
			// binding set from the list.
			_model.FieldChooser.MoveLeft.Execute();
		}

		private void fieldChooser_PropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "RightSelectedItem")
			{
				Action buttonStatus = ()=>
				{
					// Compared with the unlocalized name, so Remove stays disabled for the Fiber
					// ID field. A null selection also disables it.
					_removeBtn.Enabled = _model.FieldChooser.RightSelectedItem != null && _model.FieldChooser.RightSelectedItem.Name != "Fiber ID";
				};
				// Queued to the UI thread, so the button is changed there whichever thread raised
				// the event.
				UIApp.BeginInvokeOnUIThread(buttonStatus);
			}
		}

		/// <summary>
		/// Writes only Always or Never, so any other stored value is replaced once the box is
		/// toggled.
		/// </summary>
		private void displayReportChkBx_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			//display the report
			if(_displayReportChkBx.Checked)
				_model.Settings.DisplayAfterArchive = ReportDisplay.Always;
			else
				_model.Settings.DisplayAfterArchive = ReportDisplay.Never;
		}

		public override void OnDestroyView ()
		{
			base.OnDestroyView ();
			// Unhooked because the retained fragment runs OnCreateView again for each new view.
			// Leaving them would add a second handler on the model and keep the old view
			// referenced.
			_addBtn.Click -= addBtn_Click;
			_removeBtn.Click -= removeBtn_Click;
			_fieldAdapter.ListView = null;
			_model.FieldChooser.PropertyChanged -= fieldChooser_PropertyChanged;
			_displayReportChkBx.CheckedChange -= displayReportChkBx_CheckedChange;

			foreach (var binding in _bindings)
				binding.Dispose();
		}
	}
}
