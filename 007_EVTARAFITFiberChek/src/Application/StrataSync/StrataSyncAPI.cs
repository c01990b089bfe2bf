/*
 * Wraps a remote REST service's HTTP endpoints for user sessions, asset lookup, asset create and
 * update, and artifact uploads, all through one shared RestClient. Each call builds a RestRequest
 * with a bearer-token header, sets a resource path relative to the client's base URL, runs it
 * synchronously and wraps the raw response in an SSRestResponse. The static constructor calls
 * Configure, and Configure must be called again whenever StrataSyncConfig.BaseUrl changes. Large
 * uploads take three steps: start an upload to get its ID, send the file in numbered chunks, then
 * complete the upload. Only HTTP 200 counts as success.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using EVTARA.FIT.DotNetCommons;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
	public static class StrataSyncAPI
	{
		#region Static Data Members

		private const int _5MB = 5 * 1024 * 1024;
		/// <summary>
		/// Chunk size for large uploads, 4,194,304 bytes; a 10 MB file goes up as parts 1, 2 and 3
		/// of 4 MB, 4 MB and 2 MB.
		/// </summary>
		private const int _4MB = 4 * 1024 * 1024;
		private const int _1MB = 1 * 1024 * 1024;
		/// <summary>
		/// Shared by every request method; only Configure replaces it.
		/// </summary>
		private static RestClient _Client;

		#endregion

		#region CTORs

		static StrataSyncAPI()
		{
			// Makes sure the client exists before any request method can run.
			Configure();
		}

		#endregion

		#region HTTP Requests

		public static void Configure()
		{
			// Builds a new client only when there is none or its base URL no longer matches the
			// configured one, comparing the two as strings; otherwise the existing client is kept.
			if (_Client == null || MiscUtils.TryToString(_Client.BaseUrl) != StrataSyncConfig.BaseUrl)
			{
				_Client = new RestClient(StrataSyncConfig.BaseUrl);
			}
		}

		public static IRestResponse ValidateServerConnection(int timeout = 0)
		{
			var request = new RestRequest(Method.HEAD);
			// A timeout of zero or less leaves the client's default in place.
			if (timeout > 0)
			{
				request.Timeout = timeout;
			}
			// Sends a HEAD request to the base URL and returns the raw response, so callers check
			// its status and error fields themselves.
			return _Client.Execute(request);
		}

		public static bool ValidateAccessToken(string token)
		{
			var request = new RestRequest(Method.GET);
			request.AddHeader("Authorization", "Bearer " + token);
			request.AddHeader("Content-Type", "application/json");
			var response = _Client.Execute(request);
			var code = response.StatusCode;
			// Only an exact 200 gives true; any other status, including other 2xx codes or a
			// failed connection, gives false.
			return (code == HttpStatusCode.OK);
		}

		public static SSRestResponse<User> GetLoggedInUser(string accessToken)
		{
			var request = NewGetRequest(accessToken);

			request.Resource = "api/v1/users/myuser";
			var response = _Client.Execute(request);
			return new SSRestResponse<User>(response);
		}

		public static SSRestResponse LogoutUser(string accessToken)
		{
			var request = NewGetRequest(accessToken);

			request.Resource = "api/v1/users/logout";
			var response = _Client.Execute(request);
			return new SSRestResponse(response);
		}

		public static SSRestResponse<AssetResponse> GetAsset(string accessToken, string assetUniqueID)
		{
			var request = NewGetRequest(accessToken);

			request.Resource = "api/v1/assets/search";
			request.AddQueryParameter("assetType", "FiberChek");
			request.AddQueryParameter("uniqueId", assetUniqueID);
			var response = _Client.Execute(request);
			return new SSRestResponse<AssetResponse>(response);
		}

		/// <summary>
		/// Add an asset to StrataSync
		/// </summary>
		/// <param name="accessToken">Access token from login</param>
		/// <param name="assetInfo">Asset information</param>
		/// <returns>Create asset response</returns>
		public static SSRestResponse<AssetResponse> AddAsset(string accessToken, AssetInfo assetInfo)
		{
			var request = NewPostRequest(accessToken);

			request.Resource = "api/v1/assets";
			string assetInfoString = JsonConvert.SerializeObject(assetInfo);
			// An empty parameter name with RequestBody makes the serialized JSON the entire
			// request body.
			request.AddParameter("", assetInfoString, "application/json", ParameterType.RequestBody);
			var response = _Client.Execute(request);
			return new SSRestResponse<AssetResponse>(response);
		}

		public static SSRestResponse<AssetResponse> UpdateAsset(string accessToken,
			AssetInfo assetInfo, long assetID)
		{
			var request = NewPostRequest(accessToken);

			// The ID is formatted with the invariant culture, so the path digits do not change
			// with the machine's culture.
			request.Resource = "api/v1/assets/" + MiscUtils.ToInvariantString(assetID);
			string assetInfoString = JsonConvert.SerializeObject(assetInfo);
			request.AddParameter("", assetInfoString, "application/json", ParameterType.RequestBody);
			var response = _Client.Execute(request);
			return new SSRestResponse<AssetResponse>(response);
		}

		public static SSRestResponse<ArtifactMetadata> UploadSingleArtifact(string accessToken,
			long assetID, ArtifactMetadata metadata, string filePath)
		{
			if (metadata == null)
			{
				throw new ArgumentNullException("metadata");
			}
			if (filePath == null)
			{
				throw new ArgumentNullException("filePath");
			}
			if (String.IsNullOrEmpty(metadata.MimeType))
			{
				throw new ArgumentException("File MIME type cannot be null or empty");
			}

			// Built by hand rather than with NewPostRequest, because this request needs a
			// multipart content type instead of JSON.
			var request = new RestRequest(Method.POST);
			request.AddHeader("Authorization", "Bearer " + accessToken);
			request.AddHeader("Content-Type", "multipart/form-data");
			request.AddHeader("Accept", "*/*");

			request.Resource = "api/v1/assets/" + MiscUtils.ToInvariantString(assetID) + "/artifacts";

			// Null properties are left out of the metadata JSON.
			string metadataString = JsonConvert.SerializeObject(metadata,
				new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
			// The metadata is added first as an in-memory part named metadata.json, then the file
			// from disk follows under the same "file" field.
			request.AddFile("file", Encoding.UTF8.GetBytes(metadataString), "metadata.json", "application/json");
			
			request.AddFile("file", filePath, metadata.MimeType);

			var response = _Client.Execute(request);
			return new SSRestResponse<ArtifactMetadata>(response);
		}

		#region Large (multi-part) asset uploads

		public static SSRestResponse UploadLargeArtifact(string accessToken,
			long assetID, ArtifactMetadata metadata, string filePath)
		{
			if (metadata == null)
			{
				throw new ArgumentNullException("metadata");
			}
			if (filePath == null)
			{
				throw new ArgumentNullException("filePath");
			}
			if (String.IsNullOrEmpty(metadata.MimeType))
			{
				throw new ArgumentException("File MIME type cannot be null or empty");
			}
			var startResponse = StartLargeArtifactUpload(accessToken, assetID);
			// If the start call fails or gives no upload ID, no parts are sent and the start
			// response is returned as is.
			if (startResponse.StatusCode.IsNotOK() || !startResponse.Result.HasValue)
			{
				return startResponse;
			}
			long uploadID = startResponse.Result.Value;
			int partNumber = 1;
			// We need to upload the metadata with each part, because it could fail in the middle
			// of a larger upload, leaving the artifact in an incomplete state. So we're just going
			// to upload the metadata -- as UTF-8 encoded binary data -- with each part.
			string metadataJson = JsonConvert.SerializeObject(metadata,
				new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
			byte[] metadataJsonBytes = Encoding.UTF8.GetBytes(metadataJson);
			byte[] buffer = new byte[_4MB];
			using (FileStream fileIn = File.OpenRead(filePath))
			{
				// Reads until the stream position reaches the file length, so an empty file sends
				// no parts and goes straight to completion.
				while (fileIn.Position < fileIn.Length)
				{
				    int read = fileIn.Read(buffer, 0, buffer.Length);
					byte[] partBytes;
				    // A full read sends the shared buffer itself. A shorter read, normally the
				    // last one, is copied into an array of exact size so that stale bytes from the
				    // previous chunk are not sent; for 10 MB, the third read is 2,097,152 bytes.
				    if (read == buffer.Length)
				    {
				        partBytes = buffer;
				    }
				    else
				    {
				        partBytes = new byte[read];
				        Array.Copy(buffer, partBytes, read);
				    }
					var response = UploadLargeArtifactPart(accessToken,
						assetID, uploadID, partNumber, metadataJsonBytes, partBytes, metadata.MimeType);
					// Stops at the first part that is not OK and returns that part's response; the
					// upload is then never completed.
					if (response.StatusCode.IsNotOK())
					{
						return response;
					}
					partNumber++;
				}
			}
			// Reached only after every part has returned 200.
			return FinishLargeArtifactUpload(accessToken, assetID, uploadID);
		}

		public static SSRestResponse<long?> StartLargeArtifactUpload(string accessToken, long assetID)
		{
			var request = NewGetRequest(accessToken);

			request.Resource = "api/v1/assets/" + MiscUtils.ToInvariantString(assetID) +
			                   "/artifacts/multipart/start";

			var response = _Client.Execute(request);
			// Stays null when the body is not JSON, its Result is not an object, or it lacks
			// uploadId; that exception is swallowed and callers see a null Result.
			long? uploadID = null;
			try
			{
				var apiResponse = JsonConvert.DeserializeObject<ApiResponseBody>(response.Content);
				// Result is treated as a JSON object and its uploadId token is cast to a nullable
				// long.
				uploadID = (long?)((JObject)apiResponse.Result)["uploadId"];
			}
			catch
			{
				// Ignore exceptions -- they'll be reported in the SSRestResponse
			}
			return new SSRestResponse<long?>(response, uploadID);
		}

		public static SSRestResponse FinishLargeArtifactUpload(string accessToken,
			long assetID, long uploadID)
		{
			var request = NewPostRequest(accessToken);

			request.Resource = "api/v1/assets/" + MiscUtils.ToInvariantString(assetID) +
			                   "/artifacts/multipart/complete";

			// Completes the upload named by uploadId; the request carries no body.
			request.AddQueryParameter("uploadId", MiscUtils.ToInvariantString(uploadID));

			var response = _Client.Execute(request);
			return new SSRestResponse(response);
		}

		/// <summary>
		/// Sends one chunk; uploadId and partNumber go in the query string, and the metadata bytes
		/// go with every part.
		/// </summary>
		public static SSRestResponse<ArtifactMetadata> UploadLargeArtifactPart(string accessToken,
			long assetID, long uploadID, int partNumber, byte[] metadataJson,
			byte[] partData, string fileMimeType)
		{
			var request = new RestRequest(Method.POST);
			request.AddHeader("Authorization", "Bearer " + accessToken);
			request.AddHeader("Content-Type", "multipart/form-data");
			request.AddHeader("Accept", "*/*");

			request.Resource = "api/v1/assets/" + MiscUtils.ToInvariantString(assetID) + "/artifacts/multipart";

			request.AddQueryParameter("uploadId", MiscUtils.ToInvariantString(uploadID));
			request.AddQueryParameter("partNumber", MiscUtils.ToInvariantString(partNumber));

			request.AddFile("file", metadataJson, "metadata.json", "application/json");

			// The chunk is named "file" and sent with the original file's MIME type.
			request.AddFile("file", partData, "file", fileMimeType);

			var response = _Client.Execute(request);
			return new SSRestResponse<ArtifactMetadata>(response);
		}

		#endregion

		#endregion

		#region Common RestRequest functions

		private static RestRequest NewGetRequest(string accessToken)
		{
			return NewRequest(Method.GET, accessToken);
		}

		private static RestRequest NewPostRequest(string accessToken)
		{
			return NewRequest(Method.POST, accessToken);
		}

		/// <summary>
		/// Common base for the GET and POST helpers: adds the bearer token and a JSON content type,
		/// and leaves the resource for the caller to set.
		/// </summary>
		private static RestRequest NewRequest(Method method, string accessToken)
		{
			var request = new RestRequest(method);
			request.AddHeader("Authorization", "Bearer " + accessToken);
			request.AddHeader("Content-Type", "application/json");
			return request;
		}

		#endregion

		#region HTTP Response Status Codes

		/// <summary>
		/// Only 200 counts; 201 or 204 make IsNotOK true, which stops a large upload.
		/// </summary>
		public static bool IsOK(this HttpStatusCode statusCode)
		{
			return statusCode == HttpStatusCode.OK;
		}

		public static bool IsNotOK(this HttpStatusCode statusCode)
		{
			return !statusCode.IsOK();
		}

		#endregion
	}
}
