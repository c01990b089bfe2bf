using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Database
{
	/// <summary>
	/// StrataSync configuration
	/// </summary>
	public interface IStrataSyncInfo : INotifyPropertyChanged
	{
		/// <summary>
		/// Indicates if a we've done a successful sync to Strata.
		/// </summary>
		bool HadSuccessfulSync { get; set; }

		/// <summary>
		/// StrataSync tenant name
		/// </summary>
		string TenantCode { get; set; }

		/// <summary>
		/// StrataSync auto check frequency (how often it should ping StrataSync for new files)
		/// </summary>
		string AutoSyncingInterval { get; set; }

		/// <summary>
		/// StrataSync proxy server IP
		/// </summary>
		string ProxyServer { get; set; }

		/// <summary>
		/// StrataSync proxy server port
		/// </summary>
		string ProxyPort { get; set; }

		/// <summary>
		/// StrataSync proxy server user name
		/// </summary>
		string ProxyUsername { get; set; }

		/// <summary>
		/// StrataSync proxy server password
		/// </summary>
		string ProxyPassword { get; set; }

		/// <summary>
		/// StrataSync proxy server URL.
		/// </summary>
		string ProxyUrl { get; }

		/// <summary>
		/// IP address of strata sync server to communicate with
		/// </summary>
		string StrataSyncServer { get; set; }

		/// <summary>
		/// Indicates if strata sync is enabled or disabled.
		/// </summary>
		bool IsStrataSyncEnabled { get; set; }
	}
}
