/*
 * Builds one zip of diagnostic data in three steps. First the device's system info is gathered
 * into a dictionary. Then the files under each existing, distinct input folder are listed with
 * their zip entry names. Finally everything is written into the output file. Report sets Status
 * and FractionCompleted and raises ProgressEvent at each step. A listener can stop the run only
 * during gathering, checked once per folder; after that Status is Cancelled and no zip is written.
 * While zipping, progress is the share of files done.
 */
namespace EVTARA.FIT.FiberChek.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;

    using log4net;

    /// <summary>
    /// The diagnostic report: the device's system info and the files of the given folders (app data, archives,
    /// install and files folders), zipped into one file. Progress is told through ProgressEvent.
    /// </summary>
    public class FCMobileDiagnostics
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(FCMobileDiagnostics));

        private readonly string _outputFile;
        private readonly string[] _inputDirs;
        private readonly Android.Content.Context _context;

        public FCMobileDiagnostics(string outputFile, string inputDir, string archivesDir, string installDir, string filesDir, Android.Content.Context context)
        {
            _outputFile = outputFile;
            _inputDirs = new[] { inputDir, archivesDir, installDir, filesDir };
            _context = context;
            Status = FCMobileDiagStatus.Gathering;
            // NaN stands for progress that is not yet known, as it is during gathering.
            FractionCompleted = double.NaN;
        }

        public event EventHandler<FCMobileDiagEventArgs> ProgressEvent;

        public FCMobileDiagStatus Status { get; private set; }

        public double FractionCompleted { get; private set; }

        public void RunFullDiag()
        {
            var info = new Dictionary<string, string>();
            SystemInfo.GetGeneralInfo(info, Logger);
            SystemInfo.GetOSInfo(info, Logger);
            SystemInfo.GetDisplayInfo(_context, info, Logger);
            SystemInfo.GetBuildInfo(info, Logger);
            var files = new List<KeyValuePair<string, string>>();
            foreach (var dir in _inputDirs.Where(d => !string.IsNullOrEmpty(d) && Directory.Exists(d)).Distinct())
            {
                if (Report(FCMobileDiagStatus.Gathering, double.NaN))
                    return;
                // Entries are named under the folder's own name, e.g. /data/files/Logs/a/b.log
                // under /data/files/Logs becomes Logs/a/b.log.
                var name = new DirectoryInfo(dir).Name;
                // The output file is left out, so the zip never tries to copy itself when it sits
                // inside one of the folders.
                files.AddRange(Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                    .Where(f => f != _outputFile)
                    .Select(f => new KeyValuePair<string, string>(f, Path.Combine(name, f.Substring(dir.Length).TrimStart(Path.DirectorySeparatorChar)))));
            }

            Report(FCMobileDiagStatus.Zipping, 0);
            Directory.CreateDirectory(Path.GetDirectoryName(_outputFile));
            using (var zip = new ZipArchive(File.Create(_outputFile), ZipArchiveMode.Create))
            {
                // The writer is disposed before the next entry is created, since a ZipArchive in
                // Create mode allows only one open entry stream at a time.
                using (var writer = new StreamWriter(zip.CreateEntry("SystemInfo.txt").Open()))
                {
                    foreach (var pair in info)
                        writer.WriteLine(pair.Key + ": " + pair.Value);
                }
                for (int i = 0; i < files.Count; i++)
                {
                    try
                    {
                        using (var source = File.OpenRead(files[i].Key))
                        using (var entry = zip.CreateEntry(files[i].Value).Open())
                            source.CopyTo(entry);
                    }
                    catch (IOException e)
                    {
                        // A file that cannot be read is logged and skipped, and progress still
                        // moves on past it.
                        Logger.Error("Error adding " + files[i].Key + " to the diagnostic report", e);
                    }
                    // The fraction of files handled so far: the 3rd of 4 files reports 0.75. With
                    // no files this line is never reached, so there is no division by zero.
                    Report(FCMobileDiagStatus.Zipping, (i + 1) / (double)files.Count);
                }
            }
            Report(FCMobileDiagStatus.Finished, 1);
        }

        /// <summary>Tells the listeners; true when one of them cancelled the gathering.</summary>
        private bool Report(FCMobileDiagStatus status, double fractionCompleted)
        {
            Status = status;
            FractionCompleted = fractionCompleted;
            var args = new FCMobileDiagEventArgs(status, fractionCompleted);
            if (ProgressEvent != null)
                ProgressEvent(this, args);
            // Cancel is honoured only while gathering; a Cancel set during zipping is ignored and
            // the zip is finished.
            if (args.Cancel && status == FCMobileDiagStatus.Gathering)
            {
                Status = FCMobileDiagStatus.Cancelled;
                if (ProgressEvent != null)
                    ProgressEvent(this, new FCMobileDiagEventArgs(Status, double.NaN));
                return true;
            }
            return false;
        }
    }
}
