/*
 * Test page that writes the app's storage directory paths and the device's build fingerprint and
 * model into a text view. It then wires six buttons. The first opens SaveFileDialog with no
 * initial name and no callback. Four dereference a null object in different execution contexts: a
 * thread-pool thread, the thread marshaller, the UI handler, and the click handler itself. The
 * last executes a command whose action throws an ArgumentException.
 */
using System.Text;

using System.Timers;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

using Button = Android.Widget.Button;

using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.DotNetCommons.Threading;
using System;

namespace EVTARA.FIT.FiberChek.Mobile
{
	[Activity(Label = "ScratchPadActivity7")]
	public class ScratchPadActivity7 : ToolbarActivity
	{
		private CATActionCommand _testCommand;

		protected override View LoadContentView()
		{
			return LayoutInflater.Inflate(Resource.Layout.ScratchPadActivity7, null);
		}

		protected override void OnStart()
		{
			base.OnStart();

			// Print directory names.
			StringBuilder b = new StringBuilder();
			// Each line pairs the API call with the absolute path it returned, so paths from
			// app-private, app-external and public download locations can be compared.
			var nl = System.Environment.NewLine;
			b.AppendFormat("Context.FilesDir: {0}{1}", this.FilesDir.AbsolutePath, nl);
			b.AppendFormat("Context.GetExternalFilesDir(null): {0}{1}", this.GetExternalFilesDir(null).AbsolutePath, nl);
			b.AppendFormat("Context.GetExternalFilesDir(DirectoryDownloads): {0}{1}", this.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads).AbsolutePath, nl);
			b.AppendFormat("Environment.GetExternalStoragePublicDirectory(DirectoryDownloads): {0}{1}", Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath, nl);
			b.AppendLine();
			b.AppendFormat("Build.Fingerprint: {0}{1}", Android.OS.Build.Fingerprint, nl);
			b.AppendFormat("Build.Model: {0}{1}", Android.OS.Build.Model, nl);
			this.FindViewById<TextView>(Resource.Id.TextView).Text = b.ToString();

			((Button)FindViewById<Button>(Resource.Id.Button)).Click += btn1_Click;
			((Button)FindViewById<Button>(Resource.Id.Button2)).Click += btn2_Click;
			((Button)FindViewById<Button>(Resource.Id.Button3)).Click += btn3_Click;
			((Button)FindViewById<Button>(Resource.Id.Button4)).Click += btn4_Click;
			((Button)FindViewById<Button>(Resource.Id.Button5)).Click += btn5_Click;
			((Button)FindViewById<Button>(Resource.Id.Button6)).Click += btn6_Click;

			// The command wraps OnTestCommand and is run by btn6 through CATActionCommand.Execute,
			// so the exception starts inside the command machinery.
			_testCommand = new CATActionCommand(this, "TestCommand", OnTestCommand);
		}

		private void btn1_Click(object sender, EventArgs e)
		{
			// With a null callback, whatever name is entered is discarded when the dialog closes.
			new SaveFileDialog(null, null).Show(FragmentManager, "SaveFileDialog");
		}

		private void btn2_Click(object sender, EventArgs e)
		{
			object obj = null;
			// obj is captured as null, so GetType throws a NullReferenceException on a thread-pool
			// thread rather than on the UI thread.
			System.Threading.ThreadPool.QueueUserWorkItem(_ => System.Console.WriteLine(obj.GetType()));
		}

		private void btn3_Click(object sender, EventArgs e)
		{
			// Here the same exception is thrown synchronously, inside the UI-thread click handler.
			System.Console.WriteLine((null as object).GetType());
		}

		private void btn4_Click(object sender, EventArgs e)
		{
			object obj = null;
			// Same null dereference, run through the thread marshaller's asynchronous invoke.
			ThreadMarshallerService.GetThreadMarshaller().InvokeAsync(new Action(() => System.Console.WriteLine(obj.GetType())));
		}

		private void btn5_Click(object sender, EventArgs e)
		{
			object obj = null;
			// Same null dereference, posted to the UI handler so it runs after the click handler
			// returns.
			UIApp.Handler.Post(() => System.Console.WriteLine(obj.GetType()));
		}

		private void btn6_Click(object sender, EventArgs e)
		{
			_testCommand.Execute();
		}

		private void OnTestCommand()
		{
			throw new ArgumentException("Testing command exceptions.");
		}
	}
}
