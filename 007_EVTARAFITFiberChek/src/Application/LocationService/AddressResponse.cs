namespace EVTARA.FIT.FiberChek.Application.LocationService
{
	using Newtonsoft.Json;

	/// <summary>
	/// One result of an address look-up: the postal address found for a latitude/longitude.
	/// </summary>
	public class AddressResponse
	{
		[JsonProperty(PropertyName = "formatted_address")]
		public string Address { get; set; }
	}
}
