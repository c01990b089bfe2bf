/*
 * Displays sync progress in a non-cancelable horizontal ProgressDialog and passes a cancel request
 * back to the running sync. GetCallbacks hands out OnStatusUpdated, which the sync can call from
 * any thread. The method copies the cancel flag into the args, reposts itself to the UI thread,
 * stores the latest args, and updates the message, progress and buttons. Status that arrives
 * before the dialog exists, or after its view is destroyed, is only stored. CreateDialog replays
 * the stored status so a late-created dialog shows the current state. OK becomes usable only at
 * Done, and Cancel only sets a flag that later callbacks hand to the sync.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.Mobile.UI;

namespace EVTARA.FIT.FiberChek.Mobile.StrataSync
{
	public class SyncStatusDialog : FCMDialog
	{
		private static readonly string NewLine = System.Environment.NewLine;
		/// <summary>
		/// Starts as Initializing so that a dialog created before any callback still shows a
		/// message.
		/// </summary>
		private SyncEventArgs _syncEventArgs = new SyncEventArgs(SyncStatus2.Initializing);
		private ProgressDialog _dialog;
		private Button _okayBtn, _cancelBtn;
		private bool _cancel;

		protected override Dialog CreateDialog (Bundle savedInstanceState)
		{
			_dialog = new ProgressDialog(Activity);
			_dialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
			_dialog.SetTitle("StrataSync");
			_dialog.SetIcon(Resource.Drawable.strata_c);
			// Together with ShouldPreventDismissOnBackButton, this leaves the OK button as the way
			// to close the dialog.
			_dialog.SetCancelable(false);
			_dialog.SetCanceledOnTouchOutside(false);
			_dialog.SetProgressNumberFormat(null); // removes the 0/5 above progress bar
			_dialog.SetProgressPercentFormat(null); // removes the % below progress bar
			_dialog.SetButton((int)DialogButtonType.Positive, "OK".Localize(), delegate {}); // the OnClickListener is overriden in OnDialogShown
			_dialog.SetButton((int)DialogButtonType.Negative, "Cancel".Localize(), delegate {}); // the OnClickListener is overriden in OnDialogShown
			IconTintColor = new System.Nullable<Color>(Activity.Resources.GetColor(Resource.Color.strataSyncColorAccent));
			// Replays the latest stored status, which may have arrived before the dialog was
			// created.
			OnStatusUpdated(_syncEventArgs);

			return _dialog;
		}

		protected override bool ShouldPreventDismissOnBackButton()
		{
			return true;
		}

		protected override void OnDialogShown ()
		{
			base.OnDialogShown();
			_okayBtn = _dialog.GetButton((int)DialogButtonType.Positive);
			_cancelBtn = _dialog.GetButton((int)DialogButtonType.Negative);
			// If Done already arrived before the buttons existed, OK stays enabled; otherwise it
			// waits for Done to enable it.
			if (_okayBtn != null && _syncEventArgs.Status != SyncStatus2.Done)
				_okayBtn.Enabled = false;
			if (_cancelBtn != null)
				_cancelBtn.Click += cancelBtn_Click;
		}

		private void cancelBtn_Click (object sender, EventArgs e)
		{
			// Nothing stops here; the flag reaches the sync through the next OnStatusUpdated call.
			_cancel = true;
		}

		public Action<SyncEventArgs> GetCallbacks()
		{
			return OnStatusUpdated;
		}

		private void OnStatusUpdated(SyncEventArgs e)
		{
			// The flag is written before the thread check so that the sync thread's own args
			// object carries it on return, even though the UI work is posted elsewhere.
			e.Cancel = _cancel;

			if (!UIApp.IsMainThread())
			{
				UIApp.BeginInvokeOnUIThread(() => OnStatusUpdated(e));
				return;
			}

			_syncEventArgs = e;
			// Once OnDestroyView has cleared _dialog, updates are only stored.
			if (_dialog == null)
				return;

			string message = "";
			switch (e.Status)
			{
				default:
					break;
				case SyncStatus2.PreparingFiles:
					_dialog.SetMessage("Preparing files...".Localize() + NewLine);
					_dialog.Indeterminate = true;
					break;
				case SyncStatus2.Initializing:
					_dialog.SetMessage("Initializing...".Localize() + NewLine);
					_dialog.Indeterminate = true;
					break;
				case SyncStatus2.UploadingFiles:
					_dialog.Indeterminate = false;
					// The guard keeps a total of zero from dividing by zero; the message then
					// shows only the file line.
					if (e.TotalUploadCount > 0)
					{
						// The shown number is one ahead of the completed count and capped at the
						// total. With 2 of 5 done, this reads file 3 of 5 at 40%, and with 5 of 5
						// it reads 5 of 5 at 100%.
						message = string.Format("Uploading file {#1} of {#2}".Localize(), Math.Min(e.TotalUploadCount, e.CurrentUploadCount + 1), e.TotalUploadCount);
						_dialog.Progress = (int)(Math.Round(100.0 * ((double)e.CurrentUploadCount / (double)e.TotalUploadCount)));
					}
					if (e.CurrentDevice != null && e.CurrentFileName != null)
					{
						message += string.Format("{0}{1}/{2}", NewLine, e.CurrentDevice.UniqueID, e.CurrentFileName);
					}
					else
					{
						// The blank line keeps the message at two lines, as in the other states.
						message += NewLine;
					}
					_dialog.SetMessage(message);
					break;
				case SyncStatus2.Done:
					switch (e.Result) 
					{
						case SyncResult2.Success:
							message = "Sync Successful".Localize();
							_dialog.Progress = 100;
							break;
						case SyncResult2.UserCancelled:
							message = "Cancelled".Localize();
							break;
						case SyncResult2.NeedsLogin:
							message = "SSError_NeedsLogin".Localize();
							break;
						case SyncResult2.Error_NoInternet:
							message = "SSError_NoInternet".Localize();
							break;
						case SyncResult2.Error_LostConnection:
							message = "SSError_LostConnection".Localize();
							break;
						case SyncResult2.Error_ServerError:
							message = "SSError_ServerError".Localize();
							break;
						// Unknown, Error_Other and any unlisted result all show the same generic
						// message.
						case SyncResult2.Unknown:
						case SyncResult2.Error_Other:
						default:
							message = "Unknown Error".Localize();
							break;
					}

					message += NewLine;
					_dialog.SetMessage(message);
					_dialog.Indeterminate = false;
					// At Done the buttons are flipped, so OK can close the dialog and Cancel can
					// no longer be pressed.
					if (_okayBtn != null)
					{
						_okayBtn.Enabled = true;
					}
					if (_cancelBtn != null)
					{
						_cancelBtn.Enabled = false;
					}
					break;
			}
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			// Clearing these makes later callbacks store the args and return before touching any
			// destroyed views.
			_okayBtn = null;
			_dialog = null;
		}
	}
}
