/*
 * Contract for the application model: bootup state and Startup, the Unity container, the
 * observable shell windows, commands for a new window and opening a file, and shutdown.
 */
using System.Collections.ObjectModel;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.DotNetCommons.Collections;
using Unity;

namespace EVTARA.FIT.FiberChek.Application
{
    public interface IApplicationModel
    {
        bool IsBootupComplete { get; }
        void Startup();

        IUnityContainer Container { get; }

        ReadOnlyObservableCollection<IShellWindowModel> Windows { get; }

        ICATCommand<PropertyBag> NewWindow { get; }
        ICATCommand<string> OpenFile { get; }

        bool IsShutdown { get; }
        void Shutdown();
    }
}
