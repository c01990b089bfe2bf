/*
 * A coarser set of sync phases: preparing files, initializing, uploading, and done.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public enum SyncStatus2
    {
        PreparingFiles,
        Initializing,
        UploadingFiles,
        Done
    }
} 
