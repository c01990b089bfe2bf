/*
 * Carries settings and a device identifier over from a separate Android package installed on the
 * same device into this app, and raises one-time notices after startup. The constructor opens that
 * package's context and reads its stored version string. If opening the context does not throw, it
 * also subscribes OnFirstWindowShown to the first-window event. Each migration records a boolean
 * in this app's "FCMSettings" preferences once it finishes, so a completed migration is not
 * repeated. DoMiscChecks only sets flags; the dialogs are shown later from OnFirstWindowShown, so
 * DoMiscChecks has to run before the first window appears or the flags are still false when the
 * handler reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Android.Content;
using Android.OS;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Profiles;

using Unity;

using EventIDs = EVTARA.FIT.FiberChek.Application.EventIDs;

namespace EVTARA.FIT.FiberChek.Mobile
{
    public class MigrationManager
    {
        // Misc public
        public const string DoNotShowMissingLangDialog = "MigrationManager.DoNotShowMissingLangDialog";

        // Constants
        const string HasMigratedUserSettings = "MigrationManager.HasMigratedUserSettings";
        /// <summary>
        /// Both flags live in this app's own "FCMSettings" preferences, not in the other package's
        /// preferences.
        /// </summary>
        const string HasMigratedDeviceID = "MigrationManager.HasMigratedDeviceID";

        // Implementation
        Context _context;
        /// <summary>
        /// Stays null when the other package is missing or its context cannot be created; every
        /// migration except MigrateArchivesDir returns early on null.
        /// </summary>
        Context _fcmContext; // Contexts of FCMobile app
        IUnityContainer _container;
        /// <summary>
        /// Null when the other package's preferences hold no "ApplicationVersion". User-settings
        /// migration and the missing-language check are then skipped, although MigrateDeviceID
        /// still runs.
        /// </summary>
        string _fcmJavaVersion;

        public MigrationManager(Context context, IUnityContainer container)
        {
            _context = context;

            // Determine whether FCM 
            try
            {
                // IgnoreSecurity is what allows reading another package's private preferences.
                // This call throws when the package is not installed; the empty catch absorbs
                // that, leaving both fields null and no event handler registered.
                _fcmContext = context.CreatePackageContext("com.evtara.fiberchekmobile.activities", PackageContextFlags.IgnoreSecurity);
                _fcmJavaVersion = _fcmContext.GetSharedPreferences("FCMobileSettings", FileCreationMode.Private).GetString("ApplicationVersion", null);

                // Strategy to get user's attention to a dialog after CAT startup
                container.Resolve<IEventScope>().GetEvent(EventIDs.Application.FirstWindowShown).AddHandler(OnFirstWindowShown);
            }
            catch
            {
            }

            // Assigned outside the try, so the container is available even when the package lookup
            // failed.
            _container = container;
        }

        public string FCMJavaVersion { get { return _fcmJavaVersion; } }

        public void MigrateUserSettings()
        {
            if (_fcmContext == null || _fcmJavaVersion == null) { return; }

            try
            {
                // Check migrated flag
                var fcmSettings = _context.GetSharedPreferences("FCMSettings", FileCreationMode.Private);
                // The flag is written only at the very end, so an exception in any step below
                // leaves it false and the whole migration runs again on the next call.
                if (fcmSettings.GetBoolean(HasMigratedUserSettings, false))
                {
                    return;
                }

                var fcmSettingsJava = _fcmContext.GetSharedPreferences("FCMobileSettings", FileCreationMode.Private);

                var serial = new Dictionary<string, string>();
                // Every entry is flattened to text, with null converted to "". Booleans and
                // numbers therefore reach the TryParse helpers below as strings.
                foreach (var kvp in fcmSettingsJava.All)
                {
                    serial[kvp.Key] = kvp.Value.TryToString() ?? "";
                }

                Application.Logger.Debug("Migrating user settings from FCM.Java version {0}...", _fcmJavaVersion);

                var appSettings = _container.Resolve<IFCProAppSettings>();
                var uiSettings = _container.Resolve<IFCMobileUISettings>();
                var userInfoStore = _container.Resolve<IUserInfoStore>();
                var userInfo = userInfoStore.GetUserInfo();

                // microscope
                {
                    var microscope = appSettings.Microscope;
                    microscope.CaptureButtonBehavior = serial.Get("FCMobileAppSettings.Microscope.CaptureButtonBehavior").TryParseEnum<MicroscopeBase.ButtonBehavior>(false);
                    microscope.IsAutoCenterOn = serial.Get("FCMobileAppSettings.Microscope.IsAutoCenterOn").TryParseBool(false);
                    microscope.P5000i.FindDefectsOutsizeZones = serial.Get("FCMobileAppSettings.Microscope.P5000i.FindDefectsOutsideZones").TryParseBool(true);
                }

                // OPM
                {
                    var logFileBaseName = serial.Get("FCMobileAppSettings.OPM.LogFileBaseName");
                    // A missing or blank name falls back to "OPMLog".
                    if (logFileBaseName.IsNullOrWhiteSpace())
                    {
                        logFileBaseName = "OPMLog";
                    }
                    appSettings.OPM.LogFileBaseName = logFileBaseName;

                    appSettings.OPM.IsAutoLoggingEnabled = serial.Get("FCMobileAppSettings.OPM.IsAutoLoggingEnabled").TryParseBool(false);
                    // The stored value is in milliseconds: "3000" becomes a 3-second interval, and
                    // a missing or unparsable value gives 5 seconds.
                    appSettings.OPM.AutoLoggingInterval = TimeSpan.FromMilliseconds(serial.Get("FCMobileAppSettings.OPM.AutoLoggingInterval").TryParseInt(5000));
                }

                // Reporting
                {
                    var reporting = appSettings.Reporting;

                    var reportingMethod = serial.Get("FCMobileAppSettings.Reporting.Method").TryParseEnum<ReportingMethod>(false);
                    if (reportingMethod == ReportingMethod.None)
                    {
                        reportingMethod = ReportingMethod.SOR; // Don't disable in migration code
                    }
                    reporting.Method = reportingMethod;
                    FieldSeparator fieldSeparator = FieldSeparator.Space;
                    FieldSeparator fieldSeparatorInfer;
                    // Enum.TryParse returns false for a missing or unknown value, which keeps the
                    // Space default.
                    if (Enum.TryParse(serial.Get("FCMobileAppSettings.Reporting.FieldSeparator"), out fieldSeparatorInfer))
                    {
                        fieldSeparator = fieldSeparatorInfer;
                    }
                    userInfo.FieldSeparatorField.Value = fieldSeparator.StringValue();

                    // can't import UserName

                    var nameDict = userInfo.Fields.Where(f => f.IsValidFileNameField).ToDictionary(f => f.Name.Replace(" ", ""));
                    // The pattern is a comma list such as "Cable ID, Fiber ID", which becomes
                    // "Cable ID" and "Fiber ID" after trimming. Spaces are removed again at lookup
                    // so the names match the space-free dictionary keys.
                    var names = (serial.Get("FCMobileAppSettings.Reporting.ReportNamingPattern") ?? "").Split(',').Select(s => s.Trim()).ToArray(); // NOTE: space in field names stripped

                    // Hide all
                    foreach (var f in nameDict.Values)
                    {
                        f.IsActive = false;
                    }
                    // select indicated
                    var sortIndex = 0;
                    // Matched names get consecutive SortIndex values in pattern order, and unknown
                    // names are skipped without using an index. For example, "Bogus, Cable ID,
                    // Fiber ID" gives Cable ID 0 and Fiber ID 1.
                    foreach (var name in names)
                    {
                        var f = nameDict.Get(name.Replace(" ", ""));
                        if (f != null)
                        {
                            f.IsActive = true;
                            f.SortIndex = sortIndex;
                            sortIndex++;
                        }
                    }
                    // Special case
                    if (sortIndex == 0)
                    {
                        // Reached when nothing in the pattern matched, including an empty pattern,
                        // which splits to a single "". The fiber ID field is switched on so at
                        // least one naming field stays active; its SortIndex is left untouched.
                        userInfo.FiberIDNameField.IsActive = true;
                    }
                }

                // user info
                userInfo.Company = serial.Get("FCMobileAppSettings.UserInfo.Company");
                userInfo.Address = serial.Get("FCMobileAppSettings.UserInfo.Address");
                userInfo.Operator = serial.Get("FCMobileAppSettings.UserInfo.Operator");
                userInfo.OperatorID = serial.Get("FCMobileAppSettings.UserInfo.OperatorId");
                userInfo.Customer = serial.Get("FCMobileAppSettings.UserInfo.Customer");
                userInfo.Location = serial.Get("FCMobileAppSettings.UserInfo.Location");
                userInfo.JobID = serial.Get("FCMobileAppSettings.UserInfo.JobID");
                userInfo.JobComments = serial.Get("FCMobileAppSettings.UserInfo.JobComments");
                userInfo.CableID = serial.Get("FCMobileAppSettings.UserInfo.CableID");
                userInfo.ConnectorID = serial.Get("FCMobileAppSettings.UserInfo.ConnectorID");
                userInfo.TraySlot = serial.Get("FCMobileAppSettings.UserInfo.TraySlot");
                userInfo.TestCommentsField.Value = serial.Get("FCMobileAppSettings.UserInfo.TestComments");
                userInfo.FiberID.Name = serial.Get("FCMobileAppSettings.UserInfo.FiberID.FiberName");
                // Index and Increment default to 1 when absent or not numeric.
                userInfo.FiberID.Index = serial.Get("FCMobileAppSettings.UserInfo.FiberID.Index").TryParseInt(1);
                userInfo.FiberID.Increment = serial.Get("FCMobileAppSettings.UserInfo.FiberID.Increment").TryParseInt(1);

                // selections
                {
                    var selections = appSettings.Selections;

                    selections.PreferredInspectedMag = serial.Get("FCMobileAppSettings.DocumentModelState.PreferredInspectedMag").TryParseEnum<MagnificationType>(false);
                    selections.ShowOverlays = serial.Get("FCMobileAppSettings.DocumentModelState.ShowOverlays").TryParseBool(true);
                }
                
                // StrataLink
                { 
                    var serverUrl = serial.Get("FCMobileAppSettings.StrataSyncInfo.StrataSyncServer");
                    if (!serverUrl.IsNullOrWhiteSpace())
                    {
                        if (!serverUrl.StartsWith("https://"))
                        {
                            serverUrl = "https://" + serverUrl;
                        }
                        appSettings.StrataSync.BaseUrl = serverUrl;
                        appSettings.StrataSync.ServerType = StrataSyncSetup2.DeriveServerType(serverUrl);
                    }
                }

                // Orientation
                {
                    ScreenOrientation so = ScreenOrientation.FULL_SENSOR;
                    ScreenOrientation soInfer;
                    // An absent or unknown orientation keeps FULL_SENSOR.
                    if (Enum.TryParse(serial.Get("FCMobileUISettings.OrientationSettings.PreferredOrientation"), out soInfer))
                    {
                        so = soInfer;
                    }
                    UIApp.Current.PreferredOrientation = so;
                    UIApp.Current.UseSystemOrientation = serial.Get("FCMobileUISettings.OrientationSettings.UseSystemSetting").TryParseBool(true);
                }

                // Culture
                {
                    var useSys = serial.Get("FCMobileUISettings.LanguageSettings.UseSystemLocale").TryParseBool(true);
                    // Culture is overwritten only when the user had turned off the system locale;
                    // otherwise the current uiSettings.Culture is kept.
                    if (!useSys)
                    {
                        var lang = serial.Get("FCMobileUISettings.LanguageSettings.Language");
                        var ctry = serial.Get("FCMobileUISettings.LanguageSettings.Country");

                        uiSettings.Culture = ComputeCultureCode(lang, ctry);
                    }
                }

                // Profiles
                {
                    var profileStore = _container.Resolve<IProfileStoreMap>().GetDefaultStore();
                    var profileDict = profileStore.GetProfiles().ToDictionary(p => p.Name);

                    var profiles = profileStore.GetProfiles();

                    // metadata
                    var dirty = false;
                    foreach (var p in profiles)
                    {
                        bool b;
                        // Keys are built per profile name with an "[FBPi]" suffix, and their
                        // values go into the Legacy microscope slot. Values that do not parse
                        // leave that profile's metadata unchanged.
                        if (bool.TryParse(serial.Get(string.Format("FCMobileAppSettings.ProfilesMetadata.{0}.IsActive[FBPi]", p.Name)), out b))
                        {
                            p.Metadata.IsActive[MicroscopeType.Legacy] = b;
                            dirty = true;
                        }
                        int i;
                        if (int.TryParse(serial.Get(string.Format("FCMobileAppSettings.ProfilesMetadata.{0}.SortIndex[FBPi]", p.Name)), out i))
                        {
                            p.Metadata.SortIndex[MicroscopeType.Legacy] = i;
                            dirty = true;
                        }
                    }
                    // The store is written only if at least one value parsed, so a source with no
                    // profile metadata causes no commit.
                    if (dirty)
                    {
                        profileStore.CommitChanges(profiles, new InspectionProfile[0]);
                    }
                }

                // persist settings with checked migrated flag
                userInfoStore.PutUserInfo(userInfo);
                // Commit writes synchronously, so the flag is stored before the method returns.
                fcmSettings.Edit().PutBoolean(HasMigratedUserSettings, true).Commit();

            }
            catch (Exception e)
            {
                // The error is only logged and the flag remains unset, so the next call tries
                // again from the start.
                Application.Logger.Error("Error migrating user data from FCM.Java", e);
            }
        }

        /// <summary>
        /// Unlike MigrateUserSettings, this needs only the package context, not its version string.
        /// </summary>
        public void MigrateDeviceID()
        {
            if (_fcmContext == null) { return; }

            var fcmSettings = _context.GetSharedPreferences("FCMSettings", FileCreationMode.Private);
            if (fcmSettings.GetBoolean(HasMigratedDeviceID, false))
            {
                return;
            }

            // Extract DeviceID
            string deviceID = null;
            // A missing or unreadable "gaClientId" file leaves deviceID null. The flag then stays
            // unset and the read is retried on the next call.
            try
            {
                using (var stream = _fcmContext.OpenFileInput("gaClientId"))
                using (var reader = new System.IO.StreamReader(stream))
                {
                    deviceID = reader.ReadToEnd();
                }
            }
            catch
            {
            }

            // Write to public file
            if (!string.IsNullOrWhiteSpace(deviceID))
            {
                // The identifier is written upper-cased to a text file under the public Downloads
                // directory.
                var path = Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath, "Zalronex", "FCMobileDiagnostics", "DeviceID.txt");
                // CreateDirectory does nothing if the folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, deviceID.ToUpperInvariant());
                // Set only after the write returns. Errors from the directory or file calls are
                // not caught here and propagate to the caller.
                fcmSettings.Edit().PutBoolean(HasMigratedDeviceID, true).Commit();
            }
        }

        /// <summary>
        /// Keeps no flag, so the check runs on every call.
        /// </summary>
        public void MigrateArchivesDir(IReporting settings)
        {
            var migrateDir = Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath, "EVTARA", "FiberChekMOBILE", "Archives");
            // && binds tighter than ||. The folder is replaced when it is empty, or when the
            // archive directory exists and holds at least one file at any depth, even if Folder
            // already points somewhere else.
            if (string.IsNullOrEmpty(settings.Folder) || Directory.Exists(migrateDir) && Directory.EnumerateFiles(migrateDir, "*", SearchOption.AllDirectories).Any())
            {
                settings.Folder = migrateDir;
            }
        }

        /// <summary>
        /// Set by CheckForOutdatedDiagApp and read once in OnFirstWindowShown.
        /// </summary>
        bool _shouldNotifyOutdatedDiagApp;

        /// <summary>
        /// Set by CheckMissingLanguage. Together with _effectiveCulture, it passes the culture to
        /// the dialog shown later.
        /// </summary>
        bool _shouldNotifyMissingLang;
        string _effectiveCulture;

        public void DoMiscChecks()
        {
            CheckForOutdatedDiagApp();
            CheckMissingLanguage();
        }

        private void CheckForOutdatedDiagApp()
        {
            // vc stays -1 when the diagnostics package is not installed, because GetPackageInfo
            // throws and the catch swallows it. That case raises no notice.
            int vc = -1;
            try
            {
                var pkgName = "com.evtara.fiberchekmobilediagnostics.activities";
                vc = _context.PackageManager.GetPackageInfo(pkgName, 0).VersionCode;
            }
            catch
            {
            }
            if (vc > 0 && vc < 200) // Must be less than 7.1.x, which is build 200
            {
                _shouldNotifyOutdatedDiagApp = true;
            }
        }

        private void DoNotifyOutdatedDiagApp()
        {
            // The message text is fixed English.
            var msg = "The version of FiberChekMOBILE Diagnostics installed on this device is too old to work correctly with this app.";
            _container.Resolve<IMessageBoxService>().Show(msg);
        }

        private static string ComputeCultureCode(string lang, string country)
        {
            if (lang == null)
            {
                return "en-US";
            }
            // Input is lower-cased before the switch, so "PT" maps to "pt-BR". A null or unlisted
            // language returns "en-US".
            lang = lang.ToLowerInvariant(); // For Huawei
            switch (lang)
            {
                case "de": return "de-DE";
                // Country is used only for English: ("en", "GB") gives "en-GB", and any other
                // country gives "en-US".
                case "en": return country == "GB" ? "en-GB" : "en-US"; // US is not in migration list, but not a bad estimate. There's just no way
                case "es": return "es-ES";
                case "fr": return "fr-FR";
                case "it": return "it-IT";
                case "ja": return "ja-JP";
                case "ko": return "ko-KR";
                case "pt": return "pt-BR";
                case "ru": return "ru-RU";
                case "vi": return "vi-VN";
                case "zh": return "zh-CHS";
                default: return "en-US";
            }
        }

        private void CheckMissingLanguage()
        {
            // Runs only when the other package reported a version, so users without the old app
            // never see this dialog.
            if (_fcmJavaVersion == null)
            {
                return;
            }

            // The user can opt out permanently; the flag is stored under the public
            // DoNotShowMissingLangDialog key.
            if (UIApp.Current.GetSharedPreferences().GetBoolean(DoNotShowMissingLangDialog, false))
            {
                return;
            }

            try
            {
                // A configured culture takes precedence; when it is empty, the device's default
                // Java locale is mapped instead. For example, a device set to French ("fr", "FR")
                // yields "fr-FR".
                _effectiveCulture = _container.Resolve<IFCProUISettings>().Culture;
                if (_effectiveCulture.IsNullOrEmpty())
                {
                    var lang = Java.Util.Locale.Default.Language;
                    var ctry = Java.Util.Locale.Default.Country;

                    _effectiveCulture = ComputeCultureCode(lang, ctry);
                }

                // Any culture not beginning with "en", including "en-GB"'s non-English siblings,
                // arms the notice. Failures in the block are swallowed, leaving the flag false.
                if (!_effectiveCulture.StartsWith("en"))
                {
                    _shouldNotifyMissingLang = true;
                }
            }
            catch
            {
            }
        }

        private void DoNotifyMissingLanguage()
        {
            Application.Logger.Debug("Showing missing language dialog... EffectiveCulture = " + _effectiveCulture);

            // The dialog is attached to whichever activity is current when the first window is
            // shown.
            var dlg = new MissingLanguageDialog(_effectiveCulture);
            dlg.Show(UIApp.Current.CurrentActivity);
        }

        void OnFirstWindowShown(EVTARA.FIT.Applications.Events.CATEventArgs args)
        {
            // At most one notice is shown per first window. The language dialog wins, and the
            // outdated-diagnostics notice appears only when no language notice is pending.
            if (_shouldNotifyMissingLang)
            {
                DoNotifyMissingLanguage();
                return;
            }
            else if (_shouldNotifyOutdatedDiagApp)
            {
                DoNotifyOutdatedDiagApp();
                return;
            }
        }
    }
}
