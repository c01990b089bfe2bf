using System;

namespace EVTARA.FIT.FiberChek.Application
{
    /// <summary>
    /// Asks how to resolve a file name that is already taken (import or export); the handler sets
    /// <see cref="Resolution"/>, and <see cref="RepeatResolution"/> to apply it to the remaining conflicts.
    /// </summary>
    public class NameConflictEventArgs : EventArgs
    {
        public NameConflictEventArgs(string fileName, string fileNameRenamed, int remainingConflictCount)
        {
            FileName = fileName;
            FileNameRenamed = fileNameRenamed;
            RemainingConflictCount = remainingConflictCount;
        }

        public string FileName { get; private set; }

        public string FileNameRenamed { get; private set; }

        public int RemainingConflictCount { get; private set; }

        public NameConflictResolution Resolution { get; set; }

        public bool RepeatResolution { get; set; }
    }
}
