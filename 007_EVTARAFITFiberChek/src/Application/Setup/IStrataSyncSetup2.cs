using System.ComponentModel;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.NEW.Settings;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    /// <summary>
    /// Interface for an object that provides a view model for the
    /// "StrataSync" group of the "Setup" tab.
    /// </summary>
    /// <remarks>
    /// These objects should manage the connection to the
    /// web-based StrataSync service.  Since this service is dependent
    /// on a network connection (most likely), it will do its best to 
    /// save off the user information so that 
    /// a) it does not require constant polling to determine the user name and
    /// b) this data is available while offline
    /// 
    /// </remarks>
    public interface IStrataSyncSetup2
        : ISetupGroup,
          INotifyPropertyChanged,
		  ILoadable
    {
        IStrataSyncManager2 StrataSyncMgr { get; }

        StrataSyncServerType ServerType { get; set; }
        string BaseUrl { get; set; }
        IStrataSyncUser LoggedInUser { get; }
        void Login();
        void Logout();
        void RefreshLoggedInUser();
        void SendAccountRequest(IQuoteRequestModel request);
    }
}
