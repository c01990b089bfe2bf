namespace EVTARA.FIT.FiberChek.Application.PACU
{
    #region Using Directives
    using System.Collections.ObjectModel;
    using System.Linq;

    using Applications.Commanding;
    using Applications.Events;
    using Applications.Setup;
    using Communication.Discovery;
    using Logging;
    using Setup;
    using SmartClassFiber;
    using Unity;
    using Unity.Resolution;
    #endregion Using Directives

    /// <summary>
    /// Keeps an <see cref="IPacuDevice"/> for each Wi-Fi adapter host the discovery finds; its setup is shown
    /// through the EditingDeviceSetup event.
    /// </summary>
    public class PacuDeviceManager : IPacuDeviceManager
    {
        private readonly object _lock = new object();
        private IUnityContainer _container;
        private ObservableCollection<IPacuDevice> _devices = new ObservableCollection<IPacuDevice>();
        private CATActionCommand<IPacuDevice> _setupDeviceCmd;
        private IRaisableEvent<ISetupGroup> _editingDeviceSetupEvent;

        public PacuDeviceManager(IDiscovery<PacuDeviceHost> discovery, IUnityContainer container, IEventScope eventScope, ILoggerFactory loggerFactory)
        {
            _container = container;
            AvailableDevices = new ReadOnlyObservableCollection<IPacuDevice>(_devices);
            _setupDeviceCmd = new CATActionCommand<IPacuDevice>(this, "SetupDevice", SetupDeviceImpl, loggerFactory.CreateLogger("PacuDeviceManager.Command"));
            _editingDeviceSetupEvent = eventScope.Register<ISetupGroup>(null, EventIDs.Window.EditingDeviceSetup);

            foreach (var host in discovery.GetAvailableItems())
            {
                discovery_ItemArrived(discovery, host);
            }
            discovery.ItemArrived += discovery_ItemArrived;
            discovery.ItemRemoved += discovery_ItemRemoved;
        }

        private void discovery_ItemArrived(object sender, PacuDeviceHost host)
        {
            lock (_lock)
            {
                _devices.Add(new PacuDevice(host));
            }
        }

        private void discovery_ItemRemoved(object sender, PacuDeviceHost host)
        {
            lock (_lock)
            {
                var device = _devices.OfType<PacuDevice>().FirstOrDefault(d => d.DeviceHost == host);
                if (device != null)
                {
                    _devices.Remove(device);
                }
            }
        }

        private void SetupDeviceImpl(IPacuDevice device)
        {
            var setup = _container.Resolve<DeviceSetup>(new DependencyOverride<IPacuDevice>(device));
            _editingDeviceSetupEvent.RaiseEvent(new CATEventArgs<ISetupGroup>(this, setup));
        }

        public ReadOnlyObservableCollection<IPacuDevice> AvailableDevices { get; private set; }

        public ICATCommand<IPacuDevice> SetupDevice
        {
            get { return _setupDeviceCmd; }
        }
    }
}
