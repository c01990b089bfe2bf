/*
 * Implements the open-file, multi-file, folder and do-not-show-again dialogs on top of one
 * blocking prompt, AskFileName. AskFileName posts a save-path prompt to the handler and waits for
 * the answer. The open paths combine the typed name with InitialDirectory and require an existing
 * file. ChooseFolder creates the folder under external storage.
 */
using System.IO;
using System.Threading;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Mobile
{
    // The open-file, folder and "do not show again" dialogs of the app's dialog services: the user types the name of
    // the file (of the folder the caller names) or of the folder, in the file name dialog.
    public partial class UIApp
    {
        string AskFileName(string initialFileName)
        {
            string filename = null;
            var done = new ManualResetEvent(false);
            Handler.Post(() => this.GetSaveFilePathAsync(initialFileName, s =>
            {
                filename = s;
                done.Set();
            }));
            // This must run off the handler's thread: it blocks until the posted prompt's callback
            // runs there. A blank or whitespace answer counts as a cancel and gives null.
            done.WaitOne();
            return string.IsNullOrWhiteSpace(filename) ? null : filename;
        }

        string IFileDialogService.GetOpenFilePath()
        {
            return ((IFileDialogService)this).GetOpenFilePath(null);
        }

        string IFileDialogService.GetOpenFilePath(FileDialogParams @params)
        {
            var filename = AskFileName(@params?.InitialFileName);
            if (filename == null)
                return null;
            // For example, InitialDirectory /data and the typed name a.txt give /data/a.txt. A
            // rooted typed name replaces the directory, as Path.Combine does.
            if (@params != null && @params.InitialDirectory != null)
                filename = Path.Combine(@params.InitialDirectory, filename);
            if (File.Exists(filename))
                return filename;
            ((IMessageBoxService)this).Show("FileNotFound".Localize(filename));
            return null;
        }

        string[] IFileDialogService.GetOpenFilePaths()
        {
            return ((IFileDialogService)this).GetOpenFilePaths(null);
        }

        string[] IFileDialogService.GetOpenFilePaths(FileDialogParams @params)
        {
            // Only one file can be chosen, so the array holds zero paths or one.
            var path = ((IFileDialogService)this).GetOpenFilePath(@params);
            return path == null ? new string[0] : new[] { path };
        }

        string IFileDialogService.ChooseFolder()
        {
            var name = AskFileName(null);
            if (name == null)
                return null;
            var folder = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        MessageBoxResponse IMessageBoxServiceEx.Show(string message, string caption, string doNotShowAgainText, ref bool doNotShowAgain, MessageBoxResponse possibleResponses)
        {
            var response = ((IMessageBoxService)this).Show(message, caption, possibleResponses, MessageBoxType.Normal);
            // The second question is asked only when the text is non-empty. Otherwise
            // doNotShowAgain is left unchanged.
            if (!string.IsNullOrEmpty(doNotShowAgainText))
                doNotShowAgain = ((IMessageBoxService)this).Show(doNotShowAgainText, caption, MessageBoxResponse.YesNo, MessageBoxType.Question) == MessageBoxResponse.Yes;
            return response;
        }
    }
}
