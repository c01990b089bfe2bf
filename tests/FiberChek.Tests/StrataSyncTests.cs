/*
 * Runs the StrataSync client, the address look-up and the sync manager against local stub servers
 * started on free ports. Login plays the OAuth 2.0 implicit-grant step of the app's login dialog,
 * reading the token from the redirect instead of following it. ClosedPortUrl gives an address
 * where nothing listens, which makes a server unreachable. StrataSyncConfig.BaseUrl and the
 * AddressInfoAPI URLs are static, so each test points them at its own server, and
 * StrataSyncAPI.Configure is called after each change of BaseUrl.
 */
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.Application.LocationService;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Stubs.Servers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Web;
using Xunit;

namespace FiberChek.Tests
{
    public class StrataSyncTests
    {
        // The login as SSLoginDialog makes it: the server redirects to the callback URL with the token in the fragment.
        static string Login()
        {
            // response_type=token asks for the token in the redirect itself. The state value goes
            // along with the request and must come back unchanged.
            var request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/oauth/authorize?response_type=token&client_id={1}&state={2}&redirect_uri={3}",
                StrataSyncConfig.BaseUrl, StrataSyncConfig.ClientID, StrataSyncConfig.State, StrataSyncConfig.CallbackUrl));
            // Redirects are not followed, so the Location header pointing at the callback URL can
            // be read from this response.
            request.AllowAutoRedirect = false;
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                string location = response.Headers["Location"];
                Assert.StartsWith(StrataSyncConfig.CallbackUrl, location);
                // The token and state sit after the '#' in query-string form, so that part is
                // parsed as a query string.
                var fragment = HttpUtility.ParseQueryString(location.Substring(location.IndexOf('#') + 1));
                Assert.Equal(StrataSyncConfig.State, fragment.Get("state"));
                return fragment.Get("access_token");
            }
        }

        static string ClosedPortUrl()
        {
            // Port 0 lets the operating system pick a free loopback port. The listener is stopped
            // at once, so requests to the returned URL find nothing listening.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port;
        }

        [Fact]
        public void LogoutEndsTheTokenAndAnUnreachableServerFailsTheCheck()
        {
            // The server is started on port 0, and its actual address is read back from BaseUrl.
            using (var server = new StrataSyncServer(0, Path.Combine(Path.GetTempPath(), "StrataSyncTests")))
            {
                StrataSyncConfig.BaseUrl = server.BaseUrl;
                StrataSyncAPI.Configure();
                string token = Login();
                // An unknown token is refused. A real one passes the server check until logout,
                // after which the same token is refused.
                Assert.False(StrataSyncAPI.ValidateAccessToken("not-a-token"));
                Assert.True(StrataSyncAPI.ValidateServerConnection().StatusCode.IsOK());
                Assert.True(StrataSyncAPI.LogoutUser(token).StatusCode.IsOK());
                Assert.False(StrataSyncAPI.ValidateAccessToken(token));
            }
            // After the server is disposed, the address is moved to a closed port, so the
            // connection check fails within its 2000 ms limit.
            StrataSyncConfig.BaseUrl = ClosedPortUrl();
            StrataSyncAPI.Configure();
            Assert.False(StrataSyncAPI.ValidateServerConnection(2000).StatusCode.IsOK());
        }

        // The user-info page's address: the device's location (from the Android location service) looked up on the server.
        [Fact]
        public void AddressOfTheDeviceLocation()
        {
            using (var server = new AddressLookupServer(0))
            {
                // Both look-up addresses point at the stub, so the answer comes from it whichever
                // one is asked.
                AddressInfoAPI.BaseUrl = AddressInfoAPI.ChinaBaseUrl = server.BaseUrl;
                // The Android Application is set up before the location service is built and
                // before Application.Context is read below.
                new Android.App.Application();
                var platform = new DroidLocationService();
                var service = new LocationService(platform);
                // Pause then Resume starts listening again with no fix yet, so LastKnownLocation
                // is still null.
                service.Pause();
                service.Resume();
                Assert.Null(service.LastKnownLocation);

                var manager = (Android.Locations.LocationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService);
                // The next assertion reads the fix without waiting, so a fix pushed through the
                // GPS test provider is taken up before this call returns.
                manager.SetTestProviderLocation(Android.Locations.LocationManager.GpsProvider,
                    new Android.Locations.Location("gps") { Latitude = 48.8584, Longitude = 2.2945, Accuracy = 5, Time = 1700000000000 });
                Assert.Equal(48.8584, service.LastKnownLocation.Latitude);
                // The address is the stub's answer for these coordinates, obtained within 5000 ms.
                Assert.Equal("5 Avenue Anatole France, 75007 Paris, France", service.GetAddress(service.LastKnownLocation, 5000));
                service.Pause();
            }
        }

        // A failed look-up gives no address; inside China the China server is asked when the other fails.
        [Fact]
        public void FailedLookupGivesNoAddressAndChinaFallsBackToItsServer()
        {
            using (var server = new AddressLookupServer(0))
            {
                AddressInfoAPI.BaseUrl = AddressInfoAPI.ChinaBaseUrl = server.BaseUrl;
                // No platform service is given, since GetAddress needs only the location passed to
                // it.
                var service = new LocationService(null);
                // The stub has no address for (0, 0), so GetAddress gives null.
                Assert.Null(service.GetAddress(new Location(0, 0, 0, 10, DateTime.Now), 5000));

                // Only BaseUrl is closed, and ChinaBaseUrl still reaches the stub. The location
                // outside China gets null, while the one inside gets its address from the China
                // server.
                AddressInfoAPI.BaseUrl = ClosedPortUrl();
                Assert.Null(service.GetAddress(new Location(48.8584, 2.2945, 0, 10, DateTime.Now), 5000));
                Assert.Equal("Dongcheng, Beijing, China 100010", service.GetAddress(new Location(39.9042, 116.4074, 0, 10, DateTime.Now), 5000));
            }
        }

        // The app's side of the login (SSLoginDialog / StrataSyncUIRunner): keeps the token, logs in against the server.
        class LoginView : IAccessTokenStore, IStrataSyncLoginView
        {
            /// <summary>
            /// Filled by PutAccessToken at login, and read by the test to query the server
            /// afterwards.
            /// </summary>
            public string Token;
            public string GetAccessToken() { return Token; }
            public void PutAccessToken(string accessToken) { Token = accessToken; }
            /// <summary>
            /// Runs the real Login against the stub server. The token it returns is the one the
            /// manager keeps.
            /// </summary>
            public LoginResult DoLogin() { return new LoginResult(Login(), false); }
        }

        // Sync: an inspection report archived in a device's folder is uploaded to that device's new asset after
        // the login; one archived while that upload runs goes with the next sync; a further sync finds nothing newer.
        [Fact]
        public void SyncAllUploadsAnArchivedReport()
        {
            // InstallDirectory is static, so it is set only when nothing has set it yet.
            if (FCProEnvironment.InstallDirectory == null)
                FCProEnvironment.InstallDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // A new folder is used per run, so archives and server files from other runs are not
            // seen by this sync.
            string root = Path.Combine(Path.GetTempPath(), "StrataSyncTests" + Guid.NewGuid().ToString("N"));
            string deviceFolder = Path.Combine(root, "Archive", "P5000i_1234");
            Directory.CreateDirectory(Path.Combine(deviceFolder, "StrataSync"));
            // The device's info file names the folder its reports lie in. Its UniqueID is also the
            // key the asset is looked up by below.
            new StrataSyncDevice { Model = "P5000i", SerialNo = "1234", UniqueID = "P5000i_1234", FirmwareVersion = new Version(1, 2), BaseDirPath = deviceFolder }.writeToFile();
            var result = new CombinedInspectionResult { FiberName = "Fiber 1", CombinedEvaluation = new EvaluationResult { PassesAll = true } };
            result.AuxInfoPersistent.Set("JSONData", "{\"FileType\":\"FiberInspection\",\"OverallResult\":\"pass\",\"OperatorID\":\"TECH-9\",\"Timestamp\":\"1700000000\"}");
            var report = new InspectionReport { CombinedInspectionResult = result, UserInfo = new UserInfo(), ReportLayout = ReportLayout.Standard };
            // The report is saved as HTML in the device folder, which is where the sync finds the
            // files it uploads.
            FCProCore.App.SaveInspectionReport(report, Path.Combine(deviceFolder, "Fiber 1.html"), ReportFormat.HTML, false);

            using (var server = new StrataSyncServer(0, Path.Combine(root, "Server")))
            {
                StrataSyncConfig.BaseUrl = server.BaseUrl;
                StrataSyncAPI.Configure();
                var reporting = new FCMobileSettings().Reporting;
                // The archive root is the parent of the device folder.
                reporting.Folder = Path.Combine(root, "Archive");
                var login = new LoginView();
                var manager = new StrataSyncManager2(login, login, new InfoFileStore(root), reporting, new DictionaryEventScope(new NullLoggerFactory()));
                // No token is stored yet, so the first sync stops with NeedsLogin.
                Assert.Equal(SyncResult2.NeedsLogin, manager.SyncAll(null));
                Assert.True(manager.GetNeedsLogin());
                // PerformLogin goes through LoginView.DoLogin, and the token is stored in
                // LoginView.Token, which is read below.
                Assert.False(string.IsNullOrEmpty(manager.PerformLogin().AccessToken));

                string laterReport = Path.Combine(deviceFolder, "Fiber 2.html");
                Assert.Equal(SyncResult2.Success, manager.SyncAll(e =>
                {
                    // The first progress event that names a file marks an upload under way. Fiber
                    // 2.html is written then, once, by copying Fiber 1's bytes, so it appears
                    // during that upload.
                    if (e.CurrentFileName != null && !File.Exists(laterReport))
                        File.WriteAllBytes(laterReport, File.ReadAllBytes(Path.Combine(deviceFolder, "Fiber 1.html")));
                }));
                // The asset is found by the device's UniqueID, and the server stores each upload
                // under a folder named by the asset's Id.
                var asset = StrataSyncAPI.GetAsset(login.Token, "P5000i_1234").SingleResult;
                Assert.Equal(File.ReadAllBytes(Path.Combine(deviceFolder, "Fiber 1.html")),
                    File.ReadAllBytes(Path.Combine(root, "Server", asset.Id.ToString(), "Fiber 1.html")));
                var uploaded = new List<string>();
                // This sync sends only the report written during the previous one. The sync after
                // it has no file to report.
                Assert.Equal(SyncResult2.Success, manager.SyncAll(e => { if (e.CurrentFileName != null) uploaded.Add(e.CurrentFileName); }));
                Assert.Equal(new[] { "Fiber 2.html" }, uploaded);
                uploaded.Clear();
                Assert.Equal(SyncResult2.Success, manager.SyncAll(e => { if (e.CurrentFileName != null) uploaded.Add(e.CurrentFileName); }));
                Assert.Empty(uploaded);
            }
        }
    }
}
