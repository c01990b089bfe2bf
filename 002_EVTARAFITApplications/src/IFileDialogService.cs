using System.Collections.Generic;

namespace EVTARA.FIT.Applications
{
    public interface IFileDialogService
    {
        /// <summary>
        /// Returns the selected open file from the file dialog.
        /// </summary>
        /// <returns>The path to the open file.</returns>
        string GetOpenFilePath();

        /// <summary>
        /// Returns the selected open file from the file dialog.
        /// </summary>
        /// <param name="params">List of parameters to use for the FileDialogService API methods </param>
        /// <returns>The path to the open file.</returns>
        string GetOpenFilePath(FileDialogParams @params);

        /// <summary>
        /// Returns the selected save file from the file dialog.
        /// </summary>
        /// <returns>The path to the save file.</returns>
        string GetSaveFilePath();

        /// <summary>
        /// Returns the selected save file from the file dialog.
        /// </summary>
        /// <param name="params">List of parameters to use for the FileDialogService API methods </param>
        /// <returns>The path to the save file.</returns>
        string GetSaveFilePath(FileDialogParams @params);

        /// <summary>
        /// Returns the selected open files from the file dialog.
        /// </summary>
        /// <returns>An array of the paths of the open files.</returns>
        string[] GetOpenFilePaths();

        /// <summary>
        /// Returns the selected open files from the file dialog.
        /// </summary>
        /// <param name="params">List of parameters to use for the FileDialogService API methods</param>
        /// <returns>An array of the paths of the open files.</returns>
        string[] GetOpenFilePaths(FileDialogParams @params);

        /// <summary>
        /// Choose a folder using the selection dialog.
        /// </summary>
        /// <returns>The selected folder path.</returns>
        string ChooseFolder();
    }
}
