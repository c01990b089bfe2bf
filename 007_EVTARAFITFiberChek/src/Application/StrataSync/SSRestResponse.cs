/*
 * Copies each listed field of an existing REST response into this subclass and then tries to parse
 * the body text as an ApiResponseBody. A parse failure leaves ApiResponse null and keeps the
 * exception in ResponseBodyJsonException. The generic subclass builds its typed results from
 * ApiResponse.
 */
using System;
using Newtonsoft.Json;
using RestSharp;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
	public class SSRestResponse : RestResponse
	{
		/// <summary>
		/// Leaves every field at its default, including a null ApiResponse.
		/// </summary>
		public SSRestResponse()
		{
		}

		public SSRestResponse(IRestResponse other)
		{
			Content = other.Content;
			ContentEncoding = other.ContentEncoding;
			ContentLength = other.ContentLength;
			ContentType = other.ContentType;
			Cookies = other.Cookies;
			ErrorException = other.ErrorException;
			ErrorMessage = other.ErrorMessage;
			Headers = other.Headers;
			RawBytes = other.RawBytes;
			Request = other.Request;
			ResponseStatus = other.ResponseStatus;
			ResponseUri = other.ResponseUri;
			Server = other.Server;
			StatusCode = other.StatusCode;
			StatusDescription = other.StatusDescription;
			// Null content skips parsing, so both ApiResponse and ResponseBodyJsonException stay
			// null.
			if (Content != null)
			{
				try
				{
					ApiResponse = JsonConvert.DeserializeObject<ApiResponseBody>(Content);
				}
				catch (Exception ex)
				{
					ResponseBodyJsonException = ex;
				}
			}
		}

		public ApiResponseBody ApiResponse { get; private set; }
		public Exception ResponseBodyJsonException { get; private set; }
	}
}
