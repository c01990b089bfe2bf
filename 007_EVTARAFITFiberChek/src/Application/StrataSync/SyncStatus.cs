/*
 * Phases a sync run reports: connecting, downloading, uploading, then completion or an error.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public enum SyncStatus
    {
        Initializing = 0,
        Connecting,
        DownloadingFiles,
        UploadingFiles,
        SyncComplete,
        Error,
        Unknown
    }
}
