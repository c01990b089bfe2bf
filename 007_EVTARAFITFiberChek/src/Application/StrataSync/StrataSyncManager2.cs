namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.IO;
    using EVTARA.FIT.Applications.Events;
    using EVTARA.FIT.DotNetCommons;
    using EVTARA.FIT.FiberChek.Archive;
    using EVTARA.FIT.Logging;
    using EVTARA.FIT.SST;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using RestSharp;
    using FIT.FiberChek.Application.StrataSync;
    using EVTARA.FIT.FiberChek.NEW.Settings;

    /// <summary>
    /// StrataSyncManager provides support for uploading generated artifacts
    /// to the F3 with the StrataSync REST API.
    /// </summary>
    public class StrataSyncManager2 : IStrataSyncManager2
    {
        static ILogger Logger = EVTARA.FIT.Logging.LoggingService.GetLogger(typeof(StrataSyncManager2));

        private string _accessToken;
        private IAccessTokenStore _accessTokenStore;
        private IStrataSyncLoginView _loginView;
        private Database.IUserInfoStore _userInfoStore;
        private DateTime _lastLoginCheck;
        private EVTARA.FIT.FiberChek.NEW.Settings.IReporting _reportingSettings;
        private IRaisableEvent _prepareFilesEvent;
        private IStrataSyncUser _loggedInUser;

        /// <summary>
        /// Creates and initializes a new StrataSyncManager
        /// </summary>
        public StrataSyncManager2(IAccessTokenStore accessTokenStore, IStrataSyncLoginView loginView,
            EVTARA.FIT.FiberChek.Database.IUserInfoStore userInfoStore, IReporting reportingSettings, IEventScope eventScope)
        {
            _accessTokenStore = accessTokenStore;
            _loginView = loginView;
            _userInfoStore = userInfoStore;
            _reportingSettings = reportingSettings;
            // The event is looked up once here and raised on every SyncAll.
            _prepareFilesEvent = eventScope.Root.GetRaisableEvent(EventIDs.Application.StrataSyncPrepareFiles);
        }

        /// <summary>
        /// Returns a value indicating whether or not the StrataSync server is reachable.
        /// </summary>
        /// <returns>True if server is reachable, false otherwise.</returns>
        public bool CanReachServer()
        {
            var response = StrataSyncAPI.ValidateServerConnection(StrataSyncConfig.CheckConnectionTimeout);
            return StrataSyncAPI.IsOK(response.StatusCode);
        }

        /// <summary>
        /// Returns a value indicating whether a login is needed, validating the stored access token
        /// with the server.
        /// </summary>
        /// <returns>True if a login is needed, false otherwise.</returns>
        public bool GetNeedsLogin()
        {
            var needsLogin = false;
            // The in-memory token is always replaced by the stored one before it is validated.
            _accessToken = _accessTokenStore.GetAccessToken();
            if (string.IsNullOrEmpty(_accessToken))
            {
                needsLogin = true;
                Logger.Debug("No access token in store");
            }
            else
            {
                Logger.Debug("Validating access token...");
                needsLogin = !StrataSyncAPI.ValidateAccessToken(_accessToken);
                if (needsLogin)
                {
                    // Clearing the token makes GetNeedsLoginFast report that a login is needed
                    // until the next server check.
                    _accessToken = null;
                }

                Logger.Debug("Access token is {0}.", needsLogin ? "invalid" : "valid");
            }

            _lastLoginCheck = DateTime.Now;
            return needsLogin;
        }

        /// <summary>
        /// Shows the login view and stores the resulting access token.
        /// </summary>
        /// <returns>The result of the login.</returns>
        public LoginResult PerformLogin()
        {
            Logger.Debug("Performing login...");
            var loginResult = _loginView.DoLogin();
            // An empty token with no network error can also mean the server is down. Probing
            // reachability turns that case into a network error, so the stored token is left alone
            // rather than cleared.
            if (string.IsNullOrEmpty(loginResult.AccessToken) && !loginResult.NetworkError && !CanReachServer())
            {
                loginResult = new LoginResult(null, true);
            }

            // On any result other than a network error, the store is overwritten, even with an
            // empty token. A cancelled login or bad credentials therefore clear the saved token.
            // The cached user is dropped because it belonged to the previous token.
            if (!loginResult.NetworkError)
            {
                _accessToken = loginResult.AccessToken;
                _loggedInUser = null;
                _accessTokenStore.PutAccessToken(_accessToken);
                if (string.IsNullOrEmpty(_accessToken))
                {
                    Logger.Debug("Login failed. User cancelled or invalid credentials.");
                }
                else
                {
                    Logger.Debug("Login successful.");
                }

                // This restarts the five-minute window that GetNeedsLoginFast uses.
                _lastLoginCheck = DateTime.Now;
            }
            else
            {
                Logger.Debug("Login failed. Server unreachable.");
            }

            return loginResult;
        }

        public IStrataSyncUser GetLoggedInUser()
        {
            // The user is fetched once per token and cached. Login and logout clear the cache.
            if (GetNeedsLoginFast())
            {
                return null;
            }

            if (_loggedInUser == null)
            {
                var response = StrataSyncAPI.GetLoggedInUser(this._accessToken);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    LogFailedResponse(response);
                    return null;
                }

                _loggedInUser = response.SingleResult;
            }

            return _loggedInUser;
        }

        /// <summary>
        /// Logs out the currently logged-in user, if there is one.
        /// </summary>
        /// <returns>True if successful, false otherwise.</returns>
        public bool Logout()
        {
            // With no token there is nothing to log out, so this reports success. This check may
            // itself call the server if five minutes have passed.
            if (GetNeedsLoginFast())
            {
                _loggedInUser = null;
                return true;
            }

            var response = StrataSyncAPI.LogoutUser(this._accessToken);
            // On failure the token and the store are kept, so the user stays logged in.
            if (StrataSyncAPI.IsNotOK(response.StatusCode))
            {
                LogFailedResponse(response);
                return false;
            }

            _loggedInUser = null;
            _accessToken = null;
            _accessTokenStore.PutAccessToken(null);
            return true;
        }

        /// <summary>
        /// Syncs the data of all syncable devices to the StrataSync server, optionally invoking the specified
        /// callback method to report on status changes.
        /// </summary>
        /// <param name="callbacks">Optional. An action to perform whenever a sync status change occurs</param>
        /// <returns>The result of the sync.</returns>
        public SyncResult2 SyncAll(Action<SyncEventArgs> callbacks, IDictionary<string, string> ustatsData = null)
        {
            var result = SyncResult2.Unknown;
            var deviceSyncResults = new PropertyList();

            // A throwaway dictionary is used when none is given, so the finish block can write to
            // it unconditionally.
            if (ustatsData == null)
            {
                ustatsData = new Dictionary<string, string>();
            }

            try
            {
                // Reachability is tested before the login check, so an offline device reports
                // Error_NoInternet rather than NeedsLogin.
                if (!CanReachServer())
                {
                    result = SyncResult2.Error_NoInternet;
                    goto finish;
                }

                if (GetNeedsLoginFast())
                {
                    result = SyncResult2.NeedsLogin;
                    goto finish;
                }

                var cancel = false;

                Logger.Debug("Begining Sync All...");
                //Notify callers that we are starting
                cancel = NotifyStatusUpdated(callbacks, SyncStatus2.Initializing);
                if (cancel)
                {
                    goto cancel;
                }

                // The event is raised before the archive folder is scanned. Anything its handlers
                // write before it returns is included in this sync.
                _prepareFilesEvent.RaiseEvent();

                // First, enumerate the devices to be synced
                Logger.Debug("Enumerating syncable devices...");
                var devices = GetSyncableDevices(_reportingSettings.Folder);
                cancel = NotifyStatusUpdated(callbacks, SyncStatus2.Initializing);
                if (cancel)
                {
                    goto cancel;
                }

                // Then enumerate the files to be synced for each device
                var syncDataList = new List<SyncData>();
                var totalUploadCount = 0;
                foreach (var device in devices)
                {
                    var deviceFiles = GetFilesToSync(device);
                    syncDataList.Add(new SyncData()
                    {
                        Device = device,
                        FilesToSync = deviceFiles
                    });
                    totalUploadCount += deviceFiles.Count;

                    cancel = NotifyStatusUpdated(callbacks, SyncStatus2.Initializing);
                    if (cancel)
                    {
                        goto cancel;
                    }
                }

                Logger.Debug("Found {0} files to sync", totalUploadCount);

                // Next, add or update the corresponding asset on the server for each device
                Logger.Debug("Adding or updating assets...");
                // The operator ID is read once. It is used both when creating assets and as the
                // fallback TechId on files.
                var techID = _userInfoStore.GetUserInfo().OperatorID;

                foreach (var syncData in syncDataList)
                {
                    // Skip assets that have no files to upload
                    if (syncData.FilesToSync.Count != 0)
                    {
                        var assetResponse = AddOrUpdateAsset(syncData.Device, techID);
                        if (StrataSyncAPI.IsNotOK(assetResponse.StatusCode))
                        {
                            // Completed means the server answered with a non-OK status. Any other
                            // ResponseStatus means the request did not complete, such as a timeout
                            // or transport failure, and is reported as a lost connection.
                            if (assetResponse.ResponseStatus == ResponseStatus.Completed)
                                result = SyncResult2.Error_ServerError;
                            else
                                result = SyncResult2.Error_LostConnection;
                            NotifyStatusUpdated(callbacks, result);
                            goto finish;
                        }

                        syncData.Asset = assetResponse.SingleResult;

                        cancel = NotifyStatusUpdated(callbacks, SyncStatus2.Initializing);
                        if (cancel)
                        {
                            goto cancel;
                        }
                    }
                }

                // Finally, for each device, upload its associated files.
                Logger.Debug("Starting file uploads...");
                cancel = NotifyStatusUpdated(callbacks, new SyncEventArgs(SyncStatus2.UploadingFiles, null, null, totalUploadCount, 0));
                if (cancel)
                {
                    goto cancel;
                }

                var currentUploadCount = 0;
                foreach (var syncData in syncDataList)
                {
                    // A device's record is added just before its upload. After a failure, devData
                    // holds only the devices reached so far.
                    var deviceSyncResult = deviceSyncResults.AddNewPropertyMap();
                    deviceSyncResult.SetString("uid", syncData.Device.UniqueID);
                    deviceSyncResult.SetInt("upCount", syncData.FilesToSync.Count);

                    var lastSync = syncData.Device.LastSuccessfulSync;
                    // DateTime.MinValue marks a device that has never synced.
                    if (lastSync.DateTime == DateTime.MinValue)
                    {
                        deviceSyncResult.SetString("lastSync", "never");
                    }
                    else
                    {
                        deviceSyncResult.SetString("lastSync", lastSync.ToISO8601String());
                    }

                    // currentUploadCount is passed by ref so progress keeps counting across
                    // devices. Example: if device A has 3 files and device B has 2, B's first
                    // notification reports 3 of 5.
                    var uploadResponse = this.UploadFiles(callbacks, syncData, techID, totalUploadCount,
                        ref currentUploadCount, out cancel);

                    // The upload error is checked before the cancel flag. If the user cancels,
                    // UploadFiles returns the last OK response, so the error branch is taken only
                    // for a real failure.
                    if (StrataSyncAPI.IsNotOK(uploadResponse.StatusCode))
                    {
                        if (uploadResponse.ResponseStatus == ResponseStatus.Completed)
                            result = SyncResult2.Error_ServerError;
                        else
                            result = SyncResult2.Error_LostConnection;
                        NotifyStatusUpdated(callbacks, result);
                        goto finish;
                    }

                    if (cancel)
                    {
                        goto cancel;
                    }
                }

                result = SyncResult2.Success;
                Logger.Debug("Finished Sync All");
                NotifyStatusUpdated(callbacks, SyncResult2.Success);

                goto finish;

            cancel:
                result = Cancel(callbacks);
                goto finish;
            }
            catch (Exception e)
            {
                Logger.Error("Unexpected error syncing all!", e);
                result = SyncResult2.Error_Other;
                NotifyStatusUpdated(callbacks, SyncResult2.Error_Other);
                goto finish;
            }
        // Every path ends here, so the result is always recorded. The account lookup is skipped
        // for connection and login failures, because it needs both a reachable server and a valid
        // token.
        finish:
            ustatsData["result"] = result.ToString();
            switch (result)
            {
                case SyncResult2.Error_LostConnection:
                case SyncResult2.NeedsLogin:
                case SyncResult2.Error_NoInternet:
                    break;
                default:
                    var account = GetLoggedInUser();
                    if (account != null)
                    {
                        ustatsData.Add("accountID", account.AccountId);
                    }
                    break;
            }

            if (deviceSyncResults.Count > 0)
            {
                var syncResult = SSTUtils.ToJSONString(deviceSyncResults, false);
                // devData is the JSON of the per-device records, encoded as UTF-8 and then Base64.
                // It is added only when at least one device reached the upload stage.
                ustatsData.Add("devData", Convert.ToBase64String(Encoding.UTF8.GetBytes(syncResult)));
            }

            return result;
        }

        /// <summary>
        /// Syncs a particular device's data to the StrataSync server, optionally invoking the specified
        /// callback method to report on status changes.
        /// </summary>
        /// <param name="device">The device whose data to sync</param>
        /// <param name="callbacks">Optional. An action to perform whenever a sync status change occurs</param>
        /// <returns>The result of the sync.</returns>
        public SyncResult2 SyncDevice(IStrataSyncDevice device, Action<SyncEventArgs> callbacks, IDictionary<string, string> ustatsData = null)
        {
            var result = SyncResult2.Unknown;
            var deviceSyncResult = new PropertyMap();

            if (ustatsData == null)
            {
                ustatsData = new Dictionary<string, string>();
            }

            try
            {
                // uid and lastSync are recorded before any server check, so devData is reported
                // even for NoInternet or NeedsLogin results.
                deviceSyncResult.SetString("uid", device.UniqueID);

                var lastSync = device.LastSuccessfulSync;
                if (lastSync.DateTime == DateTime.MinValue)
                {
                    deviceSyncResult.SetString("lastSync", "never");
                }
                else
                {
                    deviceSyncResult.SetString("lastSync", lastSync.ToISO8601String());
                }

                if (!CanReachServer())
                {
                    result = SyncResult2.Error_NoInternet;
                    goto finish;
                }

                if (GetNeedsLoginFast())
                {
                    result = SyncResult2.NeedsLogin;
                    goto finish;
                }

                var cancel = false;

                Logger.Debug("Begining Sync Device...");
                //Notify callers that we are starting
                cancel = NotifyStatusUpdated(callbacks, SyncStatus2.Initializing);
                if (cancel)
                {
                    goto cancel;
                }

                // First, enumerate files to be synced for the device
                var currentUploadCount = 0;
                var deviceFiles = GetFilesToSync(device);
                var syncData = new SyncData()
                {
                    Device = device,
                    FilesToSync = deviceFiles
                };
              
                // In SyncDevice this holds the device's total file count. Upload progress is
                // tracked separately in uploadedCount, which starts at 0.
                currentUploadCount += deviceFiles.Count;
                deviceSyncResult.SetInt("upCount", currentUploadCount);

                //Notify callers that we are initializing
                cancel = NotifyStatusUpdated(callbacks, SyncStatus2.Initializing);
                if (cancel)
                {
                    goto cancel;
                }
             
                Logger.Debug("Found {0} files to sync", currentUploadCount);

                // Second, add or update the corresponding asset on the server for the device
                Logger.Debug("Adding or updating asset...");
                var techID = _userInfoStore.GetUserInfo().OperatorID;

                // Skip assets that have no files to upload
                if (syncData.FilesToSync.Count > 0)
                {
                    var assetResponse = AddOrUpdateAsset(syncData.Device, techID);
                    if (StrataSyncAPI.IsNotOK(assetResponse.StatusCode))
                    {
                        if (assetResponse.ResponseStatus == ResponseStatus.Completed)
                            result = SyncResult2.Error_ServerError;
                        else
                            result = SyncResult2.Error_LostConnection;
                        NotifyStatusUpdated(callbacks, result);
                        goto finish;
                    }

                    syncData.Asset = assetResponse.SingleResult;

                    //Notify callers that we are still initializing
                    cancel = NotifyStatusUpdated(callbacks, SyncStatus2.Initializing);
                    if (cancel)
                    {
                        goto cancel;
                    }
                }

                // Finally, upload the device's associated files.
                Logger.Debug("Starting file uploads...");
                cancel = NotifyStatusUpdated(callbacks, new SyncEventArgs(SyncStatus2.UploadingFiles, null, null, currentUploadCount, 0));
                if (cancel)
                {
                    goto cancel;
                }

                var uploadedCount = 0;
                var uploadResponse = this.UploadFiles(callbacks, syncData, techID, currentUploadCount, ref uploadedCount,
                    out cancel);

                if (StrataSyncAPI.IsNotOK(uploadResponse.StatusCode))
                {
                    if (uploadResponse.ResponseStatus == ResponseStatus.Completed)
                        result = SyncResult2.Error_ServerError;
                    else
                        result = SyncResult2.Error_LostConnection;
                    NotifyStatusUpdated(callbacks, result);
                    goto finish;
                }

                if (cancel)
                {
                    goto cancel;
                }
               
                result = SyncResult2.Success;
                Logger.Debug("Finished Sync All");
                NotifyStatusUpdated(callbacks, SyncResult2.Success);

                goto finish;

            cancel:
                result = Cancel(callbacks);
                goto finish;

            }
            #region catches!
            catch (Exception e)
            {
                result = SyncResult2.Error_Other;
                Logger.Error(String.Format("Unexpected error syncing device {0}!", device.UniqueID), e);
                NotifyStatusUpdated(callbacks, SyncResult2.Error_Other);
                goto finish;
            }
            #endregion
        finish:
            ustatsData["result"] = result.ToString();
            switch (result)
            {
                case SyncResult2.Error_LostConnection:
                case SyncResult2.NeedsLogin:
                case SyncResult2.Error_NoInternet:
                    break;
                default:
                    var account = GetLoggedInUser();
                    if (account != null)
                    {
                        ustatsData.Add("accountID", account.AccountId);
                    }
                    break;
            }

            if (deviceSyncResult.PropertyCount > 0)
            {
                var syncResult = SSTUtils.ToJSONString(deviceSyncResult, false);
                ustatsData.Add("devData", Convert.ToBase64String(Encoding.UTF8.GetBytes(syncResult)));
            }

            return result;
        }

        /// <summary>
        /// Returns an enumerable of devices in the archives folder that can be synced.
        /// </summary>
        /// <remarks>
        /// This method does not make any calls to external resources (i.e. the StrataSync
        /// server) and as such it is fast and suitable for UI-thread use.
        /// </remarks>
        /// <returns>An enumerable of synchable devices</returns>
        public IEnumerable<IStrataSyncDevice> GetSyncableDevices()
        {
            return GetSyncableDevices(_reportingSettings.Folder);
        }

        #region Private Methods
        /// <summary>
        /// Returns a value indicating whether a login is needed. The access token is validated with
        /// the server at most every five minutes; otherwise only its presence is checked.
        /// </summary>
        /// <returns>True if a login is needed, false otherwise</returns>
        private bool GetNeedsLoginFast()
        {
            var needsLogin = false;
            // The server is asked only when five minutes or more have passed since the last check.
            // Otherwise only the presence of a token is tested. Example: a check at 10:00 makes a
            // call at 10:04 use the cached answer, while a call at 10:05 validates again.
            // _lastLoginCheck starts at DateTime.MinValue, so the first call always validates.
            if ((DateTime.Now - _lastLoginCheck).TotalMinutes >= 5)
            {
                needsLogin = GetNeedsLogin();
            }
            else
            {
                needsLogin = string.IsNullOrEmpty(_accessToken);
            }

            return needsLogin;
        }

        /// <summary>
        /// Notifies callers that the data sync was cancelled by the user
        /// </summary>
        /// <param name="callbacks">Callback for sync process</param>
        /// <returns>The user cancelled sync result</returns>
        private SyncResult2 Cancel(Action<SyncEventArgs> callbacks)
        {
            Logger.Debug("User cancelled.");
            NotifyStatusUpdated(callbacks, SyncResult2.UserCancelled);
            return SyncResult2.UserCancelled;
        }

        /// <summary>
        /// Notifies callers of a status change, specified by a SyncStatus.
        /// </summary>
        /// <param name="callbacks">The delegate specified by the StrataSyncManager caller, if any.</param>
        /// <param name="status">The new status</param>
        /// <returns>True if process is canceled, false otherwise</returns>
        private bool NotifyStatusUpdated(Action<SyncEventArgs> callbacks, SyncStatus2 status)
        {
            var args = new SyncEventArgs(status);
            if (callbacks != null)
            {
                callbacks(args);
            }

            // A callback requests cancellation by setting Cancel on the args. Without a callback,
            // the sync is never cancelled.
            return args.Cancel;
        }

        /// <summary>
        /// Notifies callers of a status change, specified by a SyncResult.
        /// </summary>
        /// <param name="callbacks">The delegate specified by the StrataSyncManager caller, if any</param>
        /// <param name="result">The new status</param>
        private void NotifyStatusUpdated(Action<SyncEventArgs> callbacks, SyncResult2 result)
        {
            // Final results are sent without a return value, so a cancel set at this point is
            // ignored.
            if (callbacks != null)
            {
                callbacks(new SyncEventArgs(result));
            }
        }

        /// <summary>
        /// Notifies callers of a status change, specified by a SyncEventArgs.
        /// </summary>
        /// <param name="callbacks">The delegate specified by the StrataSyncManager caller, if any.</param>
        /// <param name="args">A SyncEventArgs that contains information about the status change.</param>
        /// <returns>True if process is canceled, false otherwise</returns>
        private bool NotifyStatusUpdated(Action<SyncEventArgs> callbacks, SyncEventArgs args)
        {
            if (callbacks != null)
            {
                callbacks(args);
            }

            return args.Cancel;
        }

        private static IList<IStrataSyncDevice> GetSyncableDevices(string archivesFolder)
        {
            var devices = new List<IStrataSyncDevice>();

            if (Directory.Exists(archivesFolder))
            {
                foreach (var serialNoDir in Directory.EnumerateDirectories(archivesFolder))
                {
                    // Skip directories whose names don't look like device serial numbers
                    var dirName = new DirectoryInfo(serialNoDir).Name;
                    // The folder name must split into exactly two parts on '_'. "AB_123" is kept,
                    // while "AB123" and "A_B_C" are skipped.
                    var dirNameParts = dirName.Split(new char[] { '_' });
                    if (dirNameParts.Length != 2)
                    {
                        continue;
                    }

                    var syncDirPath = Path.Combine(serialNoDir, "StrataSync");
                    var deviceInfoFilePath = Path.Combine(syncDirPath, "DeviceInfo.json");

                    // Skip directories that don't have StrataSync subdirectories for syncing
                    if (!File.Exists(deviceInfoFilePath))
                    {
                        continue;
                    }

                    var device = new StrataSyncDevice();
                    device.readFromFile(deviceInfoFilePath);
                    devices.Add(device);
                }
            }

            return devices;
        }

        private static IList<FileInfo> GetFilesToSync(IStrataSyncDevice device)
        {
            var filesToSync = new List<FileInfo>();
            // The marker is converted to UTC so it can be compared with LastWriteTimeUtc. Only
            // files strictly newer than it are selected. Because a successful upload sets the
            // marker to that file's own write time, the file just sent is not selected again.
            var timestampReference = device.LastSuccessfulSync.ToUniversalTime().DateTime;

            Logger.Debug("Asset {0} last successful sync: {1}", device.UniqueID, timestampReference);
            Logger.Debug("Enumerating files to sync for asset {0} in folder \"{1}\"...", device.UniqueID, device.SyncDirPath);

            var syncDir = new DirectoryInfo(device.SyncDirPath);
            if (syncDir.Exists)
            {
                // This skips files sitting directly in a folder named StrataSync, where
                // DeviceInfo.json lives, and dot-prefixed files. It also skips files whose parsed
                // metadata has no FileType. Extensions without a parser give an empty map, so only
                // .html, .pdf, .opm, .csv and .png files can ever be selected. Each selected file
                // is parsed again in GetMetadata.
                foreach (var file in syncDir.EnumerateFiles("*", SearchOption.AllDirectories)
                    .Where(f =>
                        f.LastWriteTimeUtc > timestampReference
                        && f.Directory.Name != "StrataSync"
                        && !f.Name.StartsWith(".")
                        && GetParsedMetadata(f.FullName).CanGetString("FileType")))
                {
                    filesToSync.Add(file);
                }
            }
            else
            {
                Logger.Debug("Folder does not exist.");
            }

            Logger.Debug("...found {0} files.", filesToSync.Count);

            return filesToSync;
        }

        private SSRestResponse<AssetResponse> AddOrUpdateAsset(IStrataSyncDevice device, string techID)
        {
            // The asset is looked up, added if missing, then updated using the server's own copy.
            // The returned response is from the update when an asset exists, otherwise from the
            // failed add. Callers take SingleResult from it as the asset.
            var serverAsset = (AssetResponse)null;
            var response = (SSRestResponse<AssetResponse>)null;
            response = StrataSyncAPI.GetAsset(_accessToken, device.UniqueID);
            serverAsset = response.SingleResult;

            // add new asset
            if (serverAsset == null)
            {
                Logger.Debug("Asset {0} doesn't exist on server. Adding it now...", device.UniqueID);

                var newAssetInfo = new AssetInfo();
                newAssetInfo.AssetType = "FiberChek";
                newAssetInfo.FirmwareVersion = device.FirmwareVersion.ToString();
                newAssetInfo.Model = device.Model;
                newAssetInfo.SerialNo = device.SerialNo;
                newAssetInfo.UniqueId = device.UniqueID;
                newAssetInfo.TechId = techID;

                response = StrataSyncAPI.AddAsset(_accessToken, newAssetInfo);
                serverAsset = response.SingleResult;
                if (serverAsset != null)
                {
                    Logger.Debug("Asset {0} added to server. ID: {1}", device.UniqueID, response.SingleResult.Id);
                }
                else
                {
                    Logger.Error("Failed to add asset {0} to server.", device.UniqueID);
                    LogFailedResponse(response);
                }
            }

            // update asset
            if (serverAsset != null)
            {
                Logger.Debug("Updating asset {0}", device.UniqueID);
                response = StrataSyncAPI.UpdateAsset(_accessToken, serverAsset, serverAsset.Id);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    Logger.Error("Failed to update asset {0} on server.", device.UniqueID);
                    LogFailedResponse(response);
                }
            }

            return response;
        }

        private SSRestResponse UploadFiles(Action<SyncEventArgs> callbacks, SyncData syncData, string techID,
            int totalUploadCount, ref int currentUploadCount, out bool cancel)
        {
            cancel = false;

            // The below line will create a successful response, used just as a return value so as not to return a null object
            var response = new SSRestResponse {ResponseStatus = ResponseStatus.Completed, StatusCode = System.Net.HttpStatusCode.OK};
            var device = syncData.Device;
            var asset = syncData.Asset;
            var filesToSync = syncData.FilesToSync;
            //upload oldest files first
            filesToSync = filesToSync.OrderBy(f => f.LastWriteTimeUtc).ToList();

            for (var i = 0; i < filesToSync.Count; ++i)
            {
                Logger.Debug("Uploading file \"{0}\"...", filesToSync[i].FullName);
                cancel = NotifyStatusUpdated(callbacks,
                    new SyncEventArgs(SyncStatus2.UploadingFiles, device, filesToSync[i].Name, totalUploadCount, currentUploadCount));
                if (cancel)
                {
                    break;
                }

                var fileMetadata = GetMetadata(filesToSync[i], techID);
                // For device IDs starting with FCP_ or FCM_, every artifact is sent with Overwrite
                // set.
                if (device.UniqueID.StartsWith("FCP_") || device.UniqueID.StartsWith("FCM_"))
                {
                    fileMetadata.Overwrite = true;
                }
             
                response = StrataSyncAPI.UploadSingleArtifact(_accessToken, asset.Id, fileMetadata,
                    filesToSync[i].FullName);

                if (StrataSyncAPI.IsNotOK(response.StatusCode))
                {
                    Logger.Error("Failed to upload file \"{0}\" for asset {1}", filesToSync[i].FullName,
                        device.UniqueID);
                    LogFailedResponse(response);

                    // If we can't upload this artifact, write our status to disk so that we don't make duplicate
                    // requests or overwrite interrupted uploads later on
                    device.writeToFile();
                    return response;
                }

                // The marker takes the local LastWriteTime as an offset. GetFilesToSync converts
                // it back to UTC before comparing, so both sides refer to the same instant.
                device.LastSuccessfulSync = filesToSync[i].LastWriteTime.ToDateTimeOffset();
                currentUploadCount++;
            }

            if (!cancel)
            {
                Logger.Debug("Sync finished for asset {0}", device.UniqueID);
            }

            // Only write device info to the device's sub-directory if there were files to sync for that
            // device. We don't want to write unnecessary files on a user's filesystem.
            if (filesToSync.Count > 0)
            {
                device.writeToFile();
            }

            return response;
        }

        private static void LogFailedResponse(SSRestResponse response)
        {
        }

        private ArtifactMetadata GetMetadata(FileInfo fileInfo, string techID)
        {
            var metadata = new ArtifactMetadata();

            // Determine the file name.
            metadata.Name = fileInfo.Name;

            // Determine the file URI in the file system. We have to strip away the portion of the path
            // that references where the files are saved so that we don't expose the Android filesystem.
            var uri = fileInfo.FullName;
            // The root prefix is matched case-insensitively and stripped. Example: with root
            // "/data/root", the file "/Data/Root/a/b.pdf" is sent as "/a/b.pdf". With no root
            // configured, the full path is sent.
            if (!String.IsNullOrEmpty(StrataSyncConfig.FileSystemRootDir) &&
                uri.ToLowerInvariant().StartsWith(StrataSyncConfig.FileSystemRootDir.ToLowerInvariant()))
            {
                uri = uri.Substring(StrataSyncConfig.FileSystemRootDir.Length);
            }
            metadata.FileUri = uri;

            // Determine the creation time of the file itself, as a Unix timestamp.
            metadata.CreationTime = fileInfo.CreationTime.ToDateTimeOffset().ToUnixTime();

            // Determine the file type by opening the file and performing appropriate parsing functions
            var parsedMetadata = GetParsedMetadata(fileInfo.FullName);
            string strVal;

            // Extract the artifacted timestamp from the file.
            if (parsedMetadata.GetPropertyType("Timestamp") == SSTType.String)
            {
                var timestamp = parsedMetadata.GetString("Timestamp");
                if (!timestamp.IsNullOrWhiteSpace())
                {
                    // A string timestamp is either a Unix-time string or a date string.
                    // DateTimeOffset.Parse throws on anything else, and the sync methods' catch
                    // turns that into Error_Other.
                    var dateTimeOffset = timestamp.IsUnixTimeString() ? timestamp.FromUnixTimeString() : DateTimeOffset.Parse(timestamp);
                    metadata.CreationTime = dateTimeOffset.ToUnixTime();
                }
            }
            else
            {
                var timestamp = parsedMetadata.GetDate("Timestamp");
                // A non-string timestamp whose date equals DateTimeOffset.MinValue's date is
                // treated as absent.
                if (timestamp.Date != DateTimeOffset.MinValue.Date)
                {
                    metadata.CreationTime = timestamp.ToUnixTime();
                }
            }

            metadata.FileType = parsedMetadata.GetString("FileType");

            // Determine MIME type
            metadata.MimeType = GetMimeType(fileInfo.FullName);

            metadata.Result = parsedMetadata.GetString("OverallResult");
            metadata.TechId = parsedMetadata.GetString("OperatorID");

            // The operator stored in the file takes precedence. The current user's ID is used only
            // when the file has none.
            if (metadata.TechId.IsNullOrWhiteSpace())
            {
                metadata.TechId = techID;
            }

            // Determine latitude and longitude
            strVal = parsedMetadata.GetString("GPSLocation");
            if (strVal != null)
            {
                var arrLocations = strVal.Split(new char[] { ',' });

                // "NA" in the first field means there is no position.
                if (!arrLocations[0].EqualsIgnoreCase("NA") && arrLocations.Length >= 2)
                {
                    // Degrees are scaled to integer micro-degrees. Example: "45.5,-73.6" gives
                    // 45500000 and -73600000.
                    var latitude = double.Parse(arrLocations[0]) * 1e6;
                    metadata.Latitude = Convert.ToInt64(latitude);

                    var longitude = double.Parse(arrLocations[1]) * 1e6;
                    metadata.Longitude = Convert.ToInt64(longitude);
                }
            }

            metadata.Location = parsedMetadata.GetString("Location");

            // Populate JObject
            var jInfo = new JObject();
            String strInfo = null;

            strInfo = parsedMetadata.GetString("ResultDetails");
            if (!strInfo.IsNullOrWhiteSpace())
            {
                jInfo["details"] = strInfo;
            }

            strInfo = parsedMetadata.GetString("Customer");
            if (!strInfo.IsNullOrWhiteSpace())
            {
                jInfo["cust"] = strInfo;
            }

            strInfo = parsedMetadata.GetString("CompanyName");
            if (!strInfo.IsNullOrWhiteSpace())
            {
                jInfo["co"] = strInfo;
            }

            strInfo = parsedMetadata.GetString("ProjectName");
            if (!strInfo.IsNullOrWhiteSpace())
            {
                jInfo["proj"] = strInfo;
            }

            strInfo = parsedMetadata.GetString("JobID");
            if (!strInfo.IsNullOrWhiteSpace())
            {
                jInfo["wo"] = strInfo;
            }

            strInfo = parsedMetadata.GetString("JobStatus");
            if (!strInfo.IsNullOrWhiteSpace())
            {
                jInfo["jobStatus"] = strInfo;
            }

            // Set Info property of metadata to not contain any null values and
            // be used as null if no values are set
            if (jInfo.Count > 0)
            {
                metadata.Info = jInfo;
            }

            return metadata;
        }

        private static IPropertyMap GetParsedMetadata(string filePath)
        {
            IPropertyMap metadata = new PropertyMap();
            // The extension is matched in lower case. Unknown extensions return an empty map,
            // which has no FileType.
            switch (Path.GetExtension(filePath).ToLower())
            {
                case ".html":
                case ".pdf":
                    metadata = new InspectionReportParser().parse(filePath);
                    break;
                case ".opm":
                case ".csv":
                    metadata = new OPMReportParser().parse(filePath);
                    break;
                case ".png":
                    metadata = new PngParser().parse(filePath);
                    break;
            }
            return metadata;
        }

        private static string GetMimeType(string filePath)
        {
            switch (Path.GetExtension(filePath).ToLower())
            {
                case ".txt":
                    return "text/plain";
                case ".html":
                    return "text/html";
                case ".pdf":
                    return "application/pdf";
                case ".json":
                    return "application/json";
                case ".png":
                    return "image/png";
                case ".csv":
                    return "text/csv";
                case ".xml":
                    return "text/xml";
            }

            // Extensions not listed above are sent as generic binary.
            return "application/octet-stream";
        }

        #endregion

        /// <summary>
        /// This pairs a device with its selected files and its server asset. Asset stays null when
        /// the device has no files.
        /// </summary>
        class SyncData
        {
            public AssetResponse Asset { get; set; }
            public IStrataSyncDevice Device { get; set; }
            public IList<FileInfo> FilesToSync { get; set; }
        }
    }
}
