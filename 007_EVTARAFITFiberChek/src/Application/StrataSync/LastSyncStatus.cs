/*
 * Display strings for a device's last sync state. SyncNeeded and UpgradeNeeded contain spaces that
 * their identifiers lack.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public static class LastSyncStatus
    {
        public const string Ok = "Ok";
        public const string Synchronizing = "Synchronizing";
        public const string Failed = "Failed";
        public const string SyncNeeded = "Sync Needed";
        public const string UpgradeNeeded = "Upgrade Needed";
    }
}
