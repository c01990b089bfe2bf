/*
 * Holds the StrataSync connection settings as properties that report their changes, and
 * XmlSerializer saves and loads them through the info store. Every setter raises PropertyChanged
 * for its own name. The proxy server and proxy port setters also raise it for ProxyUrl, because
 * that value is built from both of them.
 */
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Database
{
	/// <summary>
	/// StrataSync configuration
	/// </summary>
	public class StrataSyncInfo : IStrataSyncInfo
	{
		/// <summary>
		/// Each field holds nothing but its property's value; all are strings except the two flags.
		/// </summary>
		private bool _hadSuccessfulSync;
		private string _tenantCode;
		private string _autoSyncingInterval;
		private string _proxyServer;
		private string _proxyPort;
		private string _proxyUsername;
		private string _proxyPassword;
		private string _strataSyncServer;
		private bool _isStrataSyncEnabled;

		public event PropertyChangedEventHandler PropertyChanged;

		public bool HadSuccessfulSync { get { return _hadSuccessfulSync; } set { _hadSuccessfulSync = value; RaisePropertyChanged("HadSuccessfulSync"); } }
		public string TenantCode { get { return _tenantCode; } set { _tenantCode = value; RaisePropertyChanged("TenantCode"); } }
		public string AutoSyncingInterval { get { return _autoSyncingInterval; } set { _autoSyncingInterval = value; RaisePropertyChanged("AutoSyncingInterval"); } }
		public string ProxyServer { get { return _proxyServer; } set { _proxyServer = value; RaisePropertyChanged("ProxyServer"); RaisePropertyChanged("ProxyUrl"); } }
		public string ProxyPort { get { return _proxyPort; } set { _proxyPort = value; RaisePropertyChanged("ProxyPort"); RaisePropertyChanged("ProxyUrl"); } }
		public string ProxyUsername { get { return _proxyUsername; } set { _proxyUsername = value; RaisePropertyChanged("ProxyUsername"); } }
		public string ProxyPassword { get { return _proxyPassword; } set { _proxyPassword = value; RaisePropertyChanged("ProxyPassword"); } }
		public string StrataSyncServer { get { return _strataSyncServer; } set { _strataSyncServer = value; RaisePropertyChanged("StrataSyncServer"); } }
		public bool IsStrataSyncEnabled { get { return _isStrataSyncEnabled; } set { _isStrataSyncEnabled = value; RaisePropertyChanged("IsStrataSyncEnabled"); } }

		/// <summary>
		/// The proxy server and port as a URL, or null when no proxy server is set.
		/// </summary>
		public string ProxyUrl
		{
			// This property has no setter, so XmlSerializer leaves it out and it is not stored in
			// the file.
			get
			{
				// With no server there is no proxy, whatever the port.
				if (string.IsNullOrEmpty(ProxyServer))
				{
					return null;
				}
				return string.IsNullOrEmpty(ProxyPort) ? "http://" + ProxyServer : "http://" + ProxyServer + ":" + ProxyPort;
			}
		}

		private void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
