// Stand-in for the StrataSync cloud service (asset management): the OAuth login that hands out an access token,
// the user and asset calls, and the artifact (file) uploads, as the app's StrataSyncAPI and SSLoginDialog use them.
namespace EVTARA.FIT.Stubs.Servers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// One account; its tokens, assets and artifacts live in memory, the uploaded files on disk under StorageDir.
    /// Login: GET /oauth/authorize?response_type=token&amp;client_id=..&amp;state=..&amp;redirect_uri=.. signs the account
    /// in and redirects to redirect_uri#access_token=..&amp;token_type=bearer&amp;state=..
    /// </summary>
    public class StrataSyncServer : HttpStandInServer
    {
        private const int AccessDenied = 100;
        private const int AssetAlreadyExists = 103;
        private const int IncompleteBody = 107;
        private const int InvalidAssetID = 109;
        private const int MethodNotAllowed = 110;
        private const int ArtifactUploadConflict = 118;

        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly Dictionary<long, JObject> _assets = new Dictionary<long, JObject>();
        private readonly Dictionary<long, List<JObject>> _artifacts = new Dictionary<long, List<JObject>>();
        private long _nextId = 1000;

        public StrataSyncServer(int port, string storageDir)
            : base(port)
        {
            StorageDir = storageDir;
            Directory.CreateDirectory(StorageDir);
        }

        public string StorageDir { get; private set; }

        public static readonly JObject Account = new JObject
        {
            { "_id", 1 }, { "techId", "TECH-001" }, { "accountId", "ACME-0001" },
            { "loginName", "tech@acme.example" }, { "firstName", "Terry" }, { "lastName", "Tech" }
        };

        protected override void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath.TrimEnd('/');
            string method = request.HttpMethod;

            if (path == "/oauth/authorize")
            {
                Authorize(context);
                return;
            }
            if (path == "" && method == "HEAD")
            {
                Reply(context, HttpStatusCode.OK, "text/plain", new byte[0]);
                return;
            }
            string auth = request.Headers["Authorization"] ?? "";
            string token = auth.StartsWith("Bearer ") ? auth.Substring(7) : null;
            if (token == null || !_tokens.Contains(token))
            {
                Fail(context, HttpStatusCode.Unauthorized, AccessDenied, "Invalid or expired access token");
                return;
            }

            Match assetPath = Regex.Match(path, @"^/api/v1/assets/(\d+)(/artifacts)?$");
            if (path == "" && method == "GET")
                Ok(context, null);
            else if (path == "/api/v1/users/myuser" && method == "GET")
                Ok(context, Account);
            else if (path == "/api/v1/users/logout" && method == "GET")
            {
                _tokens.Remove(token);
                Ok(context, null);
            }
            else if (path == "/api/v1/assets/search" && method == "GET")
                Ok(context, new JArray(_assets.Values.Where(a =>
                    (string)a["assetType"] == request.QueryString["assetType"] && (string)a["uniqueId"] == request.QueryString["uniqueId"])));
            else if (path == "/api/v1/assets" && method == "POST")
                AddAsset(context, JObject.Parse(ReadText(request)));
            else if (assetPath.Success && method == "POST" && !_assets.ContainsKey(long.Parse(assetPath.Groups[1].Value)))
                Fail(context, HttpStatusCode.NotFound, InvalidAssetID, "No such asset");
            else if (assetPath.Success && method == "POST" && assetPath.Groups[2].Success)
                UploadArtifact(context, long.Parse(assetPath.Groups[1].Value));
            else if (assetPath.Success && method == "POST")
                UpdateAsset(context, long.Parse(assetPath.Groups[1].Value), JObject.Parse(ReadText(request)));
            else
                Fail(context, HttpStatusCode.NotFound, MethodNotAllowed, "No such call: " + method + " " + path);
        }

        private void Authorize(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            string redirectUri = query["redirect_uri"];
            if (query["response_type"] != "token" || string.IsNullOrEmpty(query["client_id"]) || string.IsNullOrEmpty(redirectUri))
            {
                Fail(context, HttpStatusCode.BadRequest, 0, "response_type=token, client_id and redirect_uri are required");
                return;
            }
            // The token is issued at once, with no login or consent step and whatever the
            // client_id, unlike an OAuth authorization server, which signs the user in before it
            // redirects with a token.
            string token = Guid.NewGuid().ToString("N");
            _tokens.Add(token);
            context.Response.RedirectLocation = string.Format("{0}#access_token={1}&token_type=bearer&state={2}",
                redirectUri, token, Uri.EscapeDataString(query["state"] ?? ""));
            Reply(context, HttpStatusCode.Found, "text/plain", new byte[0]);
        }

        private void AddAsset(HttpListenerContext context, JObject info)
        {
            if (_assets.Values.Any(a => (string)a["uniqueId"] == (string)info["uniqueId"]))
            {
                Fail(context, HttpStatusCode.BadRequest, AssetAlreadyExists, "The asset already exists");
                return;
            }
            var asset = new JObject
            {
                { "_id", _nextId++ }, { "assetStatus", "ACTIVE" }, { "inHoldingBin", false }, { "lastSync", 0 }, { "lastSyncStatus", "Sync Needed" }
            };
            asset.Merge(info);
            _assets.Add((long)asset["_id"], asset);
            _artifacts.Add((long)asset["_id"], new List<JObject>());
            Ok(context, asset);
        }

        private void UpdateAsset(HttpListenerContext context, long id, JObject info)
        {
            var asset = _assets[id];
            info.Remove("_id");
            asset.Merge(info);
            Ok(context, asset);
        }

        /// <summary>
        /// Takes the metadata.json part and the file part; the file is kept as StorageDir/asset id/file name.
        /// Without "overwrite" an artifact of the same name is refused.
        /// </summary>
        private void UploadArtifact(HttpListenerContext context, long id)
        {
            var parts = MultipartPart.Parse(context.Request.ContentType, ReadBody(context.Request));
            var metadataPart = parts.FirstOrDefault(p => p.FileName == "metadata.json");
            var filePart = parts.FirstOrDefault(p => p != metadataPart);
            if (metadataPart == null || filePart == null)
            {
                Fail(context, HttpStatusCode.BadRequest, IncompleteBody, "An upload takes a metadata.json part and a file part");
                return;
            }
            var metadata = JObject.Parse(System.Text.Encoding.UTF8.GetString(metadataPart.Data));
            string name = Path.GetFileName((string)metadata["name"] ?? filePart.FileName);
            var artifacts = _artifacts[id];
            var existing = artifacts.FirstOrDefault(a => (string)a["name"] == name);
            if (existing != null && (bool?)metadata["overwrite"] != true)
            {
                Fail(context, HttpStatusCode.Conflict, ArtifactUploadConflict, "An artifact of that name exists");
                return;
            }
            string dir = Path.Combine(StorageDir, id.ToString());
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, name), filePart.Data);
            artifacts.Remove(existing);
            metadata["name"] = name;
            artifacts.Add(metadata);
            var asset = _assets[id];
            asset["lastSync"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            asset["lastSyncStatus"] = "Ok";
            Ok(context, metadata);
        }

        private static string ReadText(HttpListenerRequest request)
        {
            return System.Text.Encoding.UTF8.GetString(ReadBody(request));
        }

        private static void Ok(HttpListenerContext context, JToken result)
        {
            Reply(context, HttpStatusCode.OK, Body(HttpStatusCode.OK, "Success", 0, null, result));
        }

        private static void Fail(HttpListenerContext context, HttpStatusCode status, int errorCode, string message)
        {
            Reply(context, status, Body(status, "Failure", errorCode, message, null));
        }

        private static JObject Body(HttpStatusCode status, string type, int errorCode, string message, JToken result)
        {
            return new JObject
            {
                { "httpStatus", (int)status }, { "type", type }, { "requestId", Guid.NewGuid().ToString("N") },
                { "serverTime", DateTime.UtcNow }, { "errorCode", errorCode }, { "message", message }, { "result", result }
            };
        }
    }
}
