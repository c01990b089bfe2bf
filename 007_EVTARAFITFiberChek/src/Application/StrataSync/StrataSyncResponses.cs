/*
 * Defines the data shapes used to talk to the sync service. ApiResponseBody is the envelope each
 * response body is parsed into, and it keeps Result as a raw token for SSRestResponse<T> to
 * convert. ArtifactMetadata, AssetInfo and AssetResponse map JSON field names onto properties.
 * StrataSyncConfig holds static settings, where setting BaseUrl also chooses ClientID.
 * SyncStatusEventArgs and LoginResult carry sync progress and login outcome.
 */
using System;
using System.Net;
using EVTARA.FIT.DotNetCommons;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
	/// <summary>
	/// Properties without JsonProperty are matched by name, which Json.NET does case-insensitively
	/// when deserializing.
	/// </summary>
	public class ApiResponseBody
	{
		public HttpStatusCode HttpStatus { get; set; }
		[JsonProperty("type")]
		public ResponseType ResponseType { get; set; }
		public string RequestId { get; set; }
		public DateTime ServerTime { get; set; }
		public ErrorCode ErrorCode { get; set; }
		[JsonProperty("message")]
		public string ErrorMessage { get; set; }
		[JsonProperty("detailedMessage")]
		public string DetailedErrorMessage { get; set; }
		/// <summary>
		/// Kept untyped so the caller can tell an object from an array before converting.
		/// </summary>
		public JToken Result { get; set; }
	}

	public class ArtifactMetadata
	{
		/// <summary>
		/// Include makes Name and FileUri appear as explicit nulls even when the serializer
		/// settings drop nulls. Other nullable fields follow those settings.
		/// </summary>
		[JsonProperty("name", NullValueHandling = NullValueHandling.Include)]
		public string Name { get; set; }
		[JsonProperty("fileUri", NullValueHandling = NullValueHandling.Include)]
		public string FileUri { get; set; }
		[JsonProperty("type")]
		public string FileType { get; set; }
		[JsonProperty("format")]
		public string MimeType { get; set; }
		/// <summary>
		/// Nullable, so these fields are null when absent from the input instead of zero.
		/// </summary>
		[JsonProperty("creationTime")]
		public long? CreationTime { get; set; }
		[JsonProperty("latitude")]
		public long? Latitude { get; set; }
		[JsonProperty("longitude")]
		public long? Longitude { get; set; }
		[JsonProperty("result")]
		public string Result { get; set; }
		[JsonProperty("location")]
		public string Location { get; set; }
		[JsonProperty("overwrite")]
		public bool Overwrite { get; set; }
		[JsonProperty("techId")]
		public string TechId { get; set; }
		[JsonProperty("info")]
		public JObject Info { get; set; }

		// Used only for large artifact uploads
		[JsonProperty("uploadId")]
		public long? UploadId { get; set; }
		[JsonProperty("partNumber")]
		public int? PartNumber { get; set; }
	}

	public class AssetInfo
	{
		[JsonProperty("assetType")]
		public string AssetType { get; set; }
		[JsonProperty("model")]
		public string Model { get; set; }
		[JsonProperty("serialNo")]
		public string SerialNo { get; set; }
		[JsonProperty("uniqueId")] 
		public string UniqueId { get; set; }
		[JsonProperty("swVersion")]
		public string FirmwareVersion { get; set; }
		[JsonProperty("techId")]
		public string TechId { get; set; }
	}

	/// <summary>
	/// Adds the fields the server returns for a stored asset. Its Id is read from the JSON key
	/// "_id".
	/// </summary>
	public class AssetResponse : AssetInfo
	{
		public AssetStatus AssetStatus { get; set; }
		[JsonProperty(PropertyName = "_id")]
		public long Id { get; set; }
		public bool InHoldingBin { get; set; }
		public long LastSync { get; set; }
		public string LastSyncStatus { get; set; }
	}

	public static class StrataSyncConfig
	{
		private static string _BaseUrl;

		/// <summary>
		/// Assigns through the property so the setter runs. Because _BaseUrl starts null, the value
		/// differs and ClientID is set before first use.
		/// </summary>
		static StrataSyncConfig()
		{
			BaseUrl = "https://stratasync.example";
		}

		public static string FileSystemRootDir { get; set; }
		public static int CheckConnectionTimeout { get; set; }

		public static string ClientID { get; set; }

		/// <summary>
		/// The state the login passes to the server and checks on the way back
		/// </summary>
		public static string State { get { return Constants.LoginState; } }

		/// <summary>
		/// Where the server sends the browser, with the access token, once the user has logged in
		/// </summary>
		public static string CallbackUrl { get { return Constants.LoginRedirectUrl; } }

		public static string BaseUrl
		{
			get { return _BaseUrl; }
			set
			{
				// Runs only on a change, so reassigning the same URL keeps any ClientID that was
				// set directly.
				if(_BaseUrl != value)
				{
					_BaseUrl = value;
					// This is an exact string comparison, so a trailing slash or different casing
					// falls through to the else branch.
					if(_BaseUrl == "https://stage.stratasync.example")
					{
						ClientID = "YOUR_STAGE_CLIENT_ID";
					}
					else
					{
						ClientID = "YOUR_CLIENT_ID";
					}
				}
			}
		}
	}

	public class SyncStatusEventArgs : EventArgs
	{
		public SyncStatusEventArgs(SyncStatus status, int totalUploadCount, int currentUploadCount)
		{
			Status = status;
			TotalUploadCount = totalUploadCount;
			CurrentUploadCount = currentUploadCount;
		}

		/// <summary>
		/// Status-only events report zero for both counts.
		/// </summary>
		public SyncStatusEventArgs(SyncStatus status)
			: this(status, 0, 0)
		{
		}

		public SyncStatusEventArgs(SyncStatus status, SyncResult result)
			: this(status, 0, 0)
		{
			Result = result;
		}

		public SyncStatus Status { get; private set; }
		public int TotalUploadCount { get; private set; }
		public int CurrentUploadCount { get; private set; }
		/// <summary>
		/// Nullable, so it is null unless the result constructor was used.
		/// </summary>
		public SyncResult? Result { get; private set; }
	}

	/// <summary>
	/// Calling this() is needed so the struct's auto-property backing fields are assigned before
	/// the setters run. A default LoginResult has a null token and NetworkError false.
	/// </summary>
	public struct LoginResult
	{
		public LoginResult(string accessToken, bool networkError)
			: this()
		{
			AccessToken = accessToken;
			NetworkError = networkError;
		}

		public string AccessToken { get; private set; }
		public bool NetworkError { get; private set; }
	}
}
