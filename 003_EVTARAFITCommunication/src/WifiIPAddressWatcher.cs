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
		/// <summary>
		/// Gets the IPv4 gateway address of the connected Wi-Fi interface, or null when there is none.
		/// </summary>
		public string IPAddress
		{
			get
			{
				var gateway = NetworkInterface.GetAllNetworkInterfaces()
					.Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 && n.OperationalStatus == OperationalStatus.Up)
					.SelectMany(n => n.GetIPProperties().GatewayAddresses)
					.FirstOrDefault(g => g.Address.AddressFamily == AddressFamily.InterNetwork);

				return gateway != null ? gateway.Address.ToString() : null;
			}
		}
	}
}
