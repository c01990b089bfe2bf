/*
 * Assembles the adapter's setup from three child pages resolved through the Unity container, each
 * handed this adapter by a dependency override. The information page is the handset's own page
 * from the ORCA namespace.
 */
namespace EVTARA.FIT.FiberChek.Application.PACU
{
    #region Using Directives
    using System.Collections.Specialized;

    using Applications;
    using Applications.Events;
    using Logging;
    using Setup;
    using Unity;
    using Unity.Resolution;
    #endregion Using Directives

    /// <summary>
    /// The Wi-Fi adapter's device setup: device information, power settings and firmware.
    /// Closes when the adapter goes away.
    /// </summary>
    public class DeviceSetup : DeviceSetupBase<IPacuDevice>
    {
        public DeviceSetup(IPacuDevice device, IPacuDeviceManager deviceMgr, IMessageBoxService msgBoxSvc, IUnityContainer container,
            IEventScope eventScope, ILoggerFactory loggerFactory)
            : base(device, device.DisplayName, deviceMgr.AvailableDevices, msgBoxSvc, eventScope, loggerFactory)
        {
            // The override is typed object, matching how the handset setup passes its device to
            // the same page.
            AddChild(container.Resolve<ORCA.DeviceInfoSetup>(new DependencyOverride<object>(device)));
            AddChild(container.Resolve<PowerSettingsSetup>(new DependencyOverride<IPacuDevice>(device)));
            AddChild(container.Resolve<PacuFirmwareUpdate>(new DependencyOverride<IPacuDevice>(device)));
        }
    }
}
