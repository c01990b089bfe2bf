using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVTARA.FIT.Logging
{
    /// <summary>
    /// This is a stack trace logger that is meant to be extremely fail safe.
    /// From the very first line of your code, use this logger to log important events to disk.
    /// Do not use with any other logging system or libraries as this class is designed to be
    /// as fail safe as possible, even at the expense of other considerations such as performance.
    /// </summary>
    public class FailSafeLogger
    {
        /// <summary>
        /// User-writeable folder in which to write file.
        /// </summary>
        private string _folder;

        /// <summary>
        /// File to write message to.
        /// </summary>
        private string _filePath;

        /// <summary>
        /// Start time of the process.
        /// </summary>
        private DateTime _startTime;

        /// <summary>
        /// Init the logger with all the information it needs to log to disk.
        /// Don't construct this class until you need to log, as part of the fail safe nature is
        /// that it doesn't occupy a file on disk.
        /// </summary>
        public FailSafeLogger()
        {
            _folder = GetSafeFolder();
            _filePath = GetSafeFileName(_folder);
            _startTime = Process.GetCurrentProcess().StartTime;
        }

        /// <summary>
        /// Logs the message to the disk.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Log(string message)
        {
            try
            {
                message = string.Format("[{0}] {1}  {2}", DateTime.Now, DateTime.Now - _startTime, message);

                using (var file = File.AppendText(_filePath))
                {
                    file.WriteLine(message);
                }
            }
            catch { }
        }

        /// <summary>
        /// Deletes out-of-date log files.
        /// If deleting any of the files fails, this method will log to logger and keep going.
        /// If an exception is catastrophically thrown, the entire method will fail silently.
        /// </summary>
        /// <param name="maxFilesToKeep">Maximum number of log files to keep before deleting
        /// the oldest ones.</param>
        public void TryDeleteOlderLogs(int maxFilesToKeep)
        {
            try
            {
                if (!string.IsNullOrEmpty(_folder) && Directory.Exists(_folder))
                {
                    string[] files = Directory.GetFiles(_folder);

                    if (files.Length > maxFilesToKeep)
                    {
                        var filesToDelete = files.Where(s => s != _filePath)
                            .Select(s => new FileInfo(s))
                            .OrderByDescending(f => f.LastWriteTime)
                            .ToList();

                        //Prepare to delete earliest files that are outside the list
                        for (int i = maxFilesToKeep; i < filesToDelete.Count; i++)
                        {
                            try { filesToDelete[i].Delete(); }
                            catch (Exception ex)
                            { Log("Error deleting older log: " + ex.Message); }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Gets a folder that can safely be written to by the current process.
        /// </summary>
        /// <returns></returns>
        private static string GetSafeFolder()
        {
            try
            {
                string fullProcessName = Process.GetCurrentProcess().ProcessName;

                string folderName;
                if (!string.IsNullOrEmpty(fullProcessName))
                {
                    // If we start assuming no more than 3 div levels (e.g., OS.Domain.App.Dll), we'll be fine.
                    fullProcessName = fullProcessName.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).First();

                    // Get rid of characters that might not be allowed as part of folder names.
                    var illegalChars = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
                    var regexPattern = string.Format("[{0}]+", illegalChars);
                    fullProcessName = Regex.Replace(fullProcessName, regexPattern, "_");

                    folderName = fullProcessName;
                }
                else
                {
                    folderName = "FailSafeLogger";
                }

                string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), folderName);

                if (!Directory.Exists(folderPath))
                    Directory.CreateDirectory(folderPath);

                return folderPath;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Finds empty log file to be written to in specified folder.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <returns></returns>
        private static string GetSafeFileName(string folder)
        {
            if (!string.IsNullOrEmpty(folder))
            {
                var now = DateTime.Now;
                string timeString = string.Format("{0:D4}{1:D2}{2:D2}", now.Year, now.Month, now.Day);

                var filePath = Path.Combine(folder, timeString);

                var temp = filePath + ".txt";
                bool fileLocked = IsFileLocked(temp);
                int numOfTries = 0;

                while (fileLocked && numOfTries < 5)
                {
                    temp = filePath + "_" + numOfTries + ".txt";
                    numOfTries++;

                    fileLocked = IsFileLocked(temp);
                }

                if (!fileLocked)
                    return temp;
            }

            return null;
        }

        /// <summary>
        /// Determines whether a file is locked.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        private static bool IsFileLocked(string file)
        {
            if (file == null || !File.Exists(file))
                return false;

            FileStream stream = null;

            try
            {
                stream = File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)

                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }
    }
}
