using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.FiberChek.Mobile.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
	/// <summary>
	/// Derived classes supply the model (LoadModel), the master list (CreateMenuItems) and the
	/// master title; this class handles selection, the busy overlay and closing the model on
	/// finish.
	/// </summary>
	public abstract class SetupActivity : MasterDetailActivity
	{
		protected ISetupGroup _model;
		protected bool _isFinishing;
		IList<MenuItem> _menuItems;
		IAddHandlerToken _closedHandlerToken;
		// 
		// Will track PropertyChanged for
		// * SelectedChild
		// * SelectedChild.IsLoading
		// 
		PropertyChangeNotifier _isLoadingNotifier;
		bool _subscribedToIsLoading;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			RequestedOrientation = UIApp.Current.GetEffectiveUIOrientation ();

			if (_model != null)
			{
				// We may have been recreated
				DefaultToFirstItem();
			}
			else
			{
				if (ShouldLoadModelInBackground)
				{
					UIApp.BeginInvokeOnBackgroundThread(DoLoadModel);
				}
				else
				{
					DoLoadModel();
				}
			}

			if (!IsShowingDetails)
			{
				// In single-pane mode, and no current page is displayed, so the master title is used.
				Title = MasterTitle;
			}
		}

		/// <summary>
		/// May run on a background thread, so UI work it triggers in DefaultToFirstItem is posted
		/// to the UI thread.
		/// </summary>
		private void DoLoadModel()
		{
			LoadModel();

			// The token check keeps OnFinalClosed from being added twice, since OnRecreate and
			// OnStart also try to add it.
			if (_closedHandlerToken == null && _model != null)
			{
				_closedHandlerToken = 
					_model.FinalClosed.AddHandler(OnFinalClosed);
			}

			DefaultToFirstItem();

			// Watches the selected child's IsLoading so the busy overlay follows whichever child
			// is selected.
			_isLoadingNotifier = new PropertyChangeNotifier(_model, "SelectedChild.IsLoading");
			_isLoadingNotifier.PropertyChanged += isLoadingNotifier_PropertyChanged;
			_subscribedToIsLoading = true;
		}

		void isLoadingNotifier_PropertyChanged(string propName, object value)
		{
			// Notifications can come from the background load, and the overlay must be changed on
			// the UI thread.
			if (!UIApp.IsMainThread())
			{
				UIApp.InvokeOnUIThread(OnIsLoadingChanged);
			}
			else
			{
				OnIsLoadingChanged();
			}
		}

		private void OnIsLoadingChanged()
		{
			if (_model != null && _model.SelectedChild != null && _model.SelectedChild.IsLoading)
			{
				_busyOverlay.Show();
			}
			else
			{
				_busyOverlay.Hide();
			}
		}

		private void DefaultToFirstItem()
		{
			if (MasterFragment.ListView != null)
			{
				// -1 means nothing is selected yet, so a restored selection is left alone.
				if (_selectedIndex == -1)
				{
					if (UIApp.IsMainThread())
					{
						MasterFragment.ListView.SetItemChecked(0, true);
						// In single-pane mode the first row is only checked; its details open when
						// tapped.
						if (IsTwoPane)
						{
							DoShowDetails(0);
						}
					}
					else
					{
						UIApp.BeginInvokeOnUIThread(() =>
						{
							MasterFragment.ListView.SetItemChecked(0, true);
							if (IsTwoPane)
							{
								DoShowDetails(0);
							}
						});
					}
				}
			}
		}

		/// <summary>
		/// Model can load in background but still indicate to show busy overlay.
		/// </summary>
		/// <value><c>true</c> if should load model in background; otherwise, <c>false</c>.</value>
		protected virtual bool ShouldLoadModelInBackground
		{
			get
			{
				return true;
			}
		}

		protected override void OnRecreate (MasterDetailActivity previousInstance)
		{
			// Taking over the previous model makes OnCreate skip reloading it.
			_model = ((SetupActivity)previousInstance)._model;
			if (_closedHandlerToken == null && _model != null)
			{
				_closedHandlerToken = 
					_model.FinalClosed.AddHandler(OnFinalClosed);
			}
			// The notifier is reused, but this instance's handler is only attached in OnStart.
			_isLoadingNotifier = ((SetupActivity)previousInstance)._isLoadingNotifier;
		}

		protected override void OnStart ()
		{
			base.OnStart ();
			if (_closedHandlerToken == null && _model != null)
			{
				_closedHandlerToken = 
					_model.FinalClosed.AddHandler(OnFinalClosed);
			}
			if (_isLoadingNotifier != null && !_subscribedToIsLoading)
			{
				_isLoadingNotifier.PropertyChanged += isLoadingNotifier_PropertyChanged;
				_subscribedToIsLoading = true;
			}
		}

		private void OnFinalClosed(CATEventArgs<SetupCloseEventArgs> e)
		{
			// A Finish started here has already begun closing the model, so the event must not
			// finish again.
			if (!_isFinishing)
			{
				UIApp.BeginInvokeOnUIThread(() =>
				{
					// base.Finish bypasses this class's Finish, so the model is not closed a
					// second time.
					base.Finish();
				});
			}
		}

		protected override void DoShowDetails(int index)
		{
			// Requests that arrive before the model exists, such as during a background load, are
			// ignored.
			if (_model != null)
			{
				base.DoShowDetails(index);
			}
		}

		protected override EVTARA.FIT.FiberChek.Mobile.UI.IFCMListViewAdapter CreateAdapter ()
		{
			_menuItems = CreateMenuItems();

			SetupItemsAdapter adapter = new SetupItemsAdapter(this) { 
				DataSource = _menuItems
			};

			return adapter;
		}

		protected override string GetTagForIndex (int index)
		{
			// Out-of-range indexes give a null title.
			if (index >= 0 && index < _menuItems.Count)
			{
				return _menuItems[index].Text;
			}
			else
			{
				return null;
			}
		}

		protected override void OnDetailsShown (int index)
		{
			if (!IsTwoPane && IsShowingDetails)
			{
				// In single-pane mode, and a fragment is displayed, so the fragment's Tag is used rather than the MasterTitle.
				Title = GetTagForIndex(index);
			}

			// Stays null when the detail view is not a SetupFragment, which clears the model's
			// selection.
			ISetupGroup selected = null;
			SetupFragment sf = CurrentDetailsFragment as SetupFragment;
			if (sf != null)
			{
				selected = sf.Model;
			}

			// Update the model with the new selection.
			_model.SetSelectedChild.Execute(selected);
		}

		public override void OnBackPressed ()
		{
			base.OnBackPressed();
			if (!IsTwoPane && !IsShowingDetails)
			{
				// In single-pane mode, and now no fragment is displayed, so the master title is used.
				Title = MasterTitle;
			}
		}
		public event EventHandler Finished;

		public override void Finish()
		{
			// This will prevent us from getting the event that says the app is exiting due to odd setting, since
			// we are the ones who are trying to close the model.
			if (_closedHandlerToken != null)
			{
				_closedHandlerToken.RemoveHandler();
			}
			// _isFinishing makes repeated calls, such as a second Back press, do nothing, so the
			// model is closed once.
			if (_model != null && !_isFinishing)
			{
				_isFinishing = true;
				// In case the derived class needs to do anything when changes are committing,
				// as a callback method allows the derived class to do it on all aspects of finishing,
				// including pressing Back.
				OnCommittingChanges();

				// The model closes off the UI thread. The activity finishes and Finished is raised
				// only after the close completes.
				UIApp.BeginInvokeOnBackgroundThread(()=>
					{
					_model.Close.ExecuteNow(true); // cancel = true, since want to discard changes
					UIApp.BeginInvokeOnUIThread(()=>
						{
							OnChangesCommitted();
							base.Finish();
							if (Finished != null)
							{
								Finished(this, EventArgs.Empty);
							}
						});
					});
			}
		}

		/// <summary>
		/// Called prior to saving the setup model, to allow derived classes
		/// to do anything they may need to prior to this work being done.
		/// Mainly this will be used to allow derived classes to handle
		/// closing out model pages other than the selected one.
		/// </summary>
		protected virtual void OnCommittingChanges()
		{
		}
		/// <summary>
		/// Called after changes are committed, to allow derived classes
		/// to do anything they need to after the changes are committed;
		/// This will be used to allow the derived class to handle
		/// CurrentDetailsFragment changes upon Back event that previously occurred prior
		/// to the model being closed.
		/// </summary>
		protected virtual void OnChangesCommitted()
		{
		}
		protected abstract void LoadModel();
		protected abstract IList<MenuItem> CreateMenuItems();
		protected abstract string MasterTitle
		{
			get;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (_closedHandlerToken != null)
			{
				_closedHandlerToken.RemoveHandler();
			}
			if (_isLoadingNotifier != null)
			{
				// The notifier itself is kept, because a recreated instance may reuse it.
				_isLoadingNotifier.PropertyChanged -= isLoadingNotifier_PropertyChanged;
			}
		}

		public override void OnTrimMemory ([Android.Runtime.GeneratedEnum] Android.Content.TrimMemory level)
		{
			base.OnTrimMemory (level);
			// UiHidden arrives whenever the UI goes out of view, so it is not logged.
			if (level != TrimMemory.UiHidden)
			{
				Mobile.Application.Logger.Info ("OnTrimMemory {0}", level);
			}
		}

		public override void OnLowMemory ()
		{
			base.OnLowMemory ();
			Mobile.Application.Logger.Warn ("Device low on memory");
		}
	}
}
