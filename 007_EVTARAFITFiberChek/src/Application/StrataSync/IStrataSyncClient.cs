/*
 * A client that runs one sync for a given device and sync info, raises status events while it
 * works, and returns a SyncResult.
 */
using System;
using EVTARA.FIT.FiberChek.Database;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public interface IStrataSyncClient
    {
        event EventHandler<SyncStatusEventArgs> SyncStatusUpdated;
        SyncResult Run(IStrataSyncInfo strataSyncInfo, IStrataSyncDevice device);
    }
}
