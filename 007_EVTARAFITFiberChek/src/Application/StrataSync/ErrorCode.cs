using System;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public enum ErrorCode
    {
        None = 0,

        /// <summary>
        /// Access denied because the value specified in cdms-access-key is invalid.
        /// </summary>
        AccessDenied = 100,

        /// <summary>
        /// The supplied account Id is invalid.
        /// </summary>
        InvalidAccountId = 101,

        /// <summary>
        /// The given asset type is invalid.
        /// </summary>
        InvalidAssetType = 102,

        /// <summary>
        /// The given asset already exists.
        /// </summary>
        AssetAlreadyExists = 103,

        /// <summary>
        /// The development library is supposed to be locked while calling this function
        /// </summary>
        AssetLocked = 104,

        /// <summary>
        /// This error code is set when the client tries to upload a file that is too big, beyond the service limit.
        /// </summary>
        EntityTooLarge = 105,

        /// <summary>
        /// The ID tag being used is invalid
        /// </summary>
        InvalidUploadID = 106,

        /// <summary>
        /// This error is used for fault tolerant transfers, and indicates the number of bytes uploaded is incorrect.
        /// </summary>
        IncompleteBody = 107,

        /// <summary>
        /// The service failed for some unknown reason.
        /// </summary>
        InternalError = 108,

        /// <summary>
        /// The specified asset Id does not exist for the specified asset type
        /// </summary>
        InvalidAssetID = 109,

        /// <summary>
        /// The specified HTTP method is not permitted against the targeted resource.
        /// </summary>
        MethodNotAllowed = 110,

        /// <summary>
        /// For Upload operations, the request must have a valid content length header.
        /// </summary>
        MissingContentLength = 111,

        /// <summary>
        /// The client failed to provide an inbound body message payload.
        /// </summary>
        MissingRequestBodyError = 112,

        /// <summary>
        /// The server could not parse the request DateTimeOffset HTTP header.
        /// </summary>
        RequestTimeTooSkewed = 113,

        /// <summary>
        /// Signature verification failed, request might have been tampered.
        /// </summary>
        SignatureDoesNotMatch = 114,

        /// <summary>
        /// The account does not have a valid asset management license.
        /// </summary>
        InvalidAssetManagementLicense = 115,

        /// <summary>
        /// The supplied account does not have a valid test data license.
        /// </summary>
        InvalidTestDataLicense = 116,

        /// <summary>
        /// The file or directory name specified is not a valid local artifact id.
        /// </summary>
        InvalidArtifactID = 117,

        /// <summary>
        /// The request did not purge the target before uploading.
        /// </summary>
        ArtifactUploadConflict = 118,

        /// <summary>
        /// The supplied groups file contains an unrecognized entry.
        /// </summary>
        InvalidGroupFile = 119,

        /// <summary>
        /// The server did not receive the 'cdms-signature', 'cdms-date', or 'cdms-access-key' headers required to authenticate the request.
        /// </summary>
        MissingSecurityHeader = 120
    }
}
