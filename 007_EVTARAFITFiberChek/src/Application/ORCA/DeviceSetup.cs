/*
 * Builds the handset's setup from child pages resolved through the Unity container, each given
 * this handset by a dependency override. The pages are added in a fixed order: information,
 * settings, firmware, then the microscope pages if there is a microscope, and user info last. The
 * base also receives the device manager's device list.
 */
using System.Collections.Specialized;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Logging;

using Unity;
using Unity.Resolution;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    /// <summary>
    /// The handset's device setup: device information, settings, firmware, and with its microscope the optical
    /// settings and licensing; then the user info it stores. Closes when the handset goes away.
    /// </summary>
    public class DeviceSetup : DeviceSetupBase<IOrcaDevice>
    {
        public DeviceSetup(IOrcaDevice device, IOrcaDeviceManager deviceMgr, IMessageBoxService msgBoxSvc, IUnityContainer container,
            IEventScope eventScope, ILoggerFactory loggerFactory)
            : base(device, device.DisplayName, deviceMgr.AvailableDevices, msgBoxSvc, eventScope, loggerFactory)
        {
            // The info page is resolved with an override typed object, so the device is passed as
            // object to match.
            AddChild(container.Resolve<DeviceInfoSetup>(new DependencyOverride<object>(device)));
            AddChild(container.Resolve<DeviceSettingsSetup>(new DependencyOverride<IOrcaDevice>(device)));
            AddChild(container.Resolve<OrcaFirmwareUpdate>(new DependencyOverride<IOrcaDevice>(device)));
            var microscope = device.LogicalPCM;
            // Optical settings and licensing both need the handset's microscope, so a handset
            // without one gets neither page.
            if (microscope != null)
            {
                AddChild(container.Resolve<CalibrationsSetup>(new DependencyOverride<LocalizedString>(new LocalizedString("Optical Settings")),
                    new DependencyOverride<MicroscopeBase>(microscope)));
                AddChild(container.Resolve<LicensingSetup>(new DependencyOverride<SCFMicroscope>(microscope)));
            }
            AddChild(container.Resolve<DeviceUserInfoSetup>(new DependencyOverride<IOrcaDevice>(device)));
        }
    }
}
