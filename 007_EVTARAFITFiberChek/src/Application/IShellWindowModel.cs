/*
 * Contract for a shell window model: loading, its Unity container, new-window and open-file
 * commands, a close callback, flags for whether software, device or any setup is open, the window
 * title and the loaded state.
 */
using System.ComponentModel;
using EVTARA.FIT.Applications.Commanding;
using Unity;

namespace EVTARA.FIT.FiberChek.Application
{
    public interface IShellWindowModel : INotifyPropertyChanged
    {
        void Load();

        IUnityContainer Container { get; }

        ICATCommand NewWindow { get; }
        ICATCommand<string> OpenFile { get; }

        void OnWindowClosed();

        bool IsSoftwareSetupOpen { get; }
        bool IsDeviceSetupOpen { get; }
        bool IsSetupOpen { get; }

        string WindowTitle { get; set; }
        bool IsLoaded { get; set; }
    }
}
