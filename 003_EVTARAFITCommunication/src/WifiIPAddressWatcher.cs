using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace EVTARA.FIT.Communication
{
	/// <summary>
	/// Tells the address of the Wi-Fi network's gateway, i.e. the access point the device (e.g. a Pacu) provides.
	/// </summary>
	public class WifiIPAddressWatcher
	{
		private readonly string _address;

		/// <param name="address">The address to tell instead (a setting, e.g. 127.0.0.1 where a device stand-in runs), or null for the gateway's.</param>
		public WifiIPAddressWatcher(string address = null)
		{
			_address = address;
		}

		/// <summary>
		/// Gets the address given, else the IPv4 gateway address of the connected Wi-Fi interface, or null when there is none.
		/// </summary>
		public string IPAddress
		{
			get
			{
				if (_address != null)
				{
					return _address;
				}

				var gateway = NetworkInterface.GetAllNetworkInterfaces()
					.Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 && n.OperationalStatus == OperationalStatus.Up)
					.SelectMany(n => n.GetIPProperties().GatewayAddresses)
					.FirstOrDefault(g => g.Address.AddressFamily == AddressFamily.InterNetwork);

				return gateway != null ? gateway.Address.ToString() : null;
			}
		}
	}
}
