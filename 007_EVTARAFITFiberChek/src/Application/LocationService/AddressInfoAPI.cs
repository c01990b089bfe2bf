namespace EVTARA.FIT.FiberChek.Application.LocationService
{
	using RestSharp;

	/// <summary>
	/// Client of the address look-up (reverse geocoding) service: turns "latitude,longitude" into the
	/// addresses found there. The service is reached at BaseUrl, or at ChinaBaseUrl inside China.
	/// </summary>
	public static class AddressInfoAPI
	{
		static AddressInfoAPI()
		{
			BaseUrl = "https://maps.example";
			ChinaBaseUrl = "https://maps.example.cn";
		}

		public static string BaseUrl { get; set; }

		public static string ChinaBaseUrl { get; set; }

		public static MapRestResponse<AddressResponse> GetAddress(string latLng, bool useChinaServer, int timeout)
		{
			var client = new RestClient(useChinaServer ? ChinaBaseUrl : BaseUrl);
			var request = new RestRequest("maps/api/geocode/json", Method.GET);
			request.AddQueryParameter("latlng", latLng);
			if (timeout > 0)
			{
				request.Timeout = timeout;
			}
			return new MapRestResponse<AddressResponse>(client.Execute(request));
		}
	}
}
