/*
 * Dialog fragment asking for a report or file name, prefilled and fully selected when an initial
 * name is given. The OK button only records acceptance. The callback runs on dismissal and gets
 * the field's text after OK, and null after Cancel or any other dismissal.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Mobile.UI;

namespace EVTARA.FIT.FiberChek.Mobile
{
	/// <summary>
	/// A dialog that allows the user to enter a file name.
	/// </summary>
	public class SaveFileDialog : FCMDialog
	{
		private EditText _fileNameField;
		private string _initialFileName;
		private Action<string> _callback;
		private bool _okay;

		public SaveFileDialog(string initialFileName, Action<string> callback)
		{
			_initialFileName = initialFileName;
			_callback = callback;
		}

		protected override Dialog CreateDialog(Bundle savedInstanceState)
		{
			var builder = new AlertDialog.Builder(Activity);
			builder.SetTitle(@"Save".Localize());
			builder.SetMessage("Report/File Name".Localize() + ":");
			var view = Activity.LayoutInflater.Inflate(Resource.Layout.SaveFileDialog, null);
			_fileNameField = view.FindViewById<EditText>(Resource.Id.FileNameField);
			if (!String.IsNullOrWhiteSpace(_initialFileName))
			{
				_fileNameField.Text = _initialFileName;
				// Selecting all lets the first keystroke replace the suggested name.
				_fileNameField.SelectAll();
			}
			builder.SetView(view);
			builder.SetPositiveButton("OK".Localize(), (o, e) => _okay = true);
			builder.SetNegativeButton("Cancel".Localize(), (o, e) => { });
			return builder.Create();
		}

		public override void OnDismiss(IDialogInterface dialog)
		{
			// Dismissal comes after the button handler, so _okay is already set when it is read
			// here. A null callback is skipped.
			base.OnDismiss(dialog);

			if (_callback != null)
				_callback(_okay ? _fileNameField.Text : null);
		}
	}
}
