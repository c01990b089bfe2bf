/*
 * Wraps a REST response and converts the parsed body's result token into typed values: a JSON
 * object becomes Result, a JSON array becomes Results, and SingleResult takes Result or else the
 * first list item. Conversion errors are stored in ResultJsonException instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
	public class SSRestResponse<T> : SSRestResponse
	{
		public SSRestResponse(IRestResponse other)
			: base(other)
		{
			Results = new List<T>();
			if (ApiResponse != null)
			{
				if (ApiResponse.Result is JObject)
				{
					try
					{
						Result = ApiResponse.Result.ToObject<T>();
					}
					catch (Exception ex)
					{
						ResultJsonException = ex;
					}
				}
				else if (ApiResponse.Result is JArray)
				{
					try
					{
						// Each array element is cast to JObject. A non-object element or a failed
						// conversion stops the loop, but items added before it stay in Results.
						foreach (JObject obj in (JArray)ApiResponse.Result)
						{
							Results.Add(obj.ToObject<T>());
						}
					}
					catch(Exception ex)
					{
						ResultJsonException = ex;
					}
				}
			}
			// For a non-nullable value type T, Result is never null, so this branch is always
			// taken and Results is not consulted.
			if (Result != null)
			{
				SingleResult = Result;
			}
			else
			{
				SingleResult = Results.FirstOrDefault<T>();
			}
		}

		/// <summary>
		/// Takes an already typed result, so Results stays empty and no JSON conversion happens.
		/// </summary>
		public SSRestResponse(IRestResponse other, T result)
			: base(other)
		{
			Results = new List<T>();
			SingleResult = Result = result;
		}

		public T Result { get; private set; }
		public IList<T> Results { get; private set; }
		public Exception ResultJsonException { get; private set; }
		public T SingleResult { get; private set; }
	}
}
