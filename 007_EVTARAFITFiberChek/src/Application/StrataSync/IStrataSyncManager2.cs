/*
 * Higher-level sync contract. It covers checking whether the server can be reached and whether a
 * login is needed, logging in and out, listing the devices that can be synced, and getting the
 * signed-in user. It can sync one device or all of them, and reports each outcome as a
 * SyncResult2.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public interface IStrataSyncManager2
    {
        bool CanReachServer();
        bool GetNeedsLogin();
        LoginResult PerformLogin();
        /// <summary>
        /// Progress arrives through the callback. The usage statistics dictionary is optional and
        /// defaults to null.
        /// </summary>
        SyncResult2 SyncAll(Action<SyncEventArgs> callbacks, IDictionary<string, string> ustatsData = null);
        SyncResult2 SyncDevice(IStrataSyncDevice device, Action<SyncEventArgs> callbacks, IDictionary<string, string> ustatsData = null);
        IEnumerable<IStrataSyncDevice> GetSyncableDevices();
        IStrataSyncUser GetLoggedInUser();
        bool Logout();
    }
}
