using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.LocationService;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.Stubs.Devices;
using Unity;
using EVTARA.FIT.Communication.Android;
using EVTARA.FIT.Devices.Android;
using EVTARA.FIT.Devices;
using Xunit;

namespace FiberChek.Tests
{
    public class WorkflowTests
    {
        // The microscope view's quick test on a P5000i: Test gives each zone's result, Save writes the report.
        [Fact]
        public void QuickTestInspectsTheFiberAndArchivesTheReport()
        {
            using (var rig = new Rig())
            {
                var workflow = new QuickTestWorkflow(rig.Container, rig.Selector, new InfoFileStore(rig.Dir), new Notes(), null);
                new InspectionWorkflowManager(workflow);
                workflow.IsActive = true;
                Assert.Equal(QuickTestMode.Test, workflow.Mode);
                Assert.True(Rig.WaitFor(() => workflow.TestFiber.CanExecute));

                workflow.TestFiber.Execute();
                Assert.True(Rig.WaitFor(() => workflow.IsInspected));
                var result = workflow.LastInspectionResult;
                Assert.Equal(ErrorCode.Inspection_Pass, result.InspectionCode);
                var zones = result.CombinedEvaluation.Zones;
                Assert.Equal(new[] { "Core", "Cladding", "Contact" }, zones.Select(z => z.Name));
                Assert.Equal(zones.All(z => z.PassesAll), result.CombinedEvaluation.PassesAll);
                Assert.Same(result, workflow.InspectionDocumentModel.SourceInspectionResult);
                Assert.NotNull(workflow.EndfaceDocumentModel.SelectedImage);

                workflow.SaveReport.Param1 = "fiber1.html";
                workflow.SaveReport.Execute();
                Assert.True(Rig.WaitFor(() => workflow.IsArchived));
                var archived = Path.Combine(rig.Dir, ((SCFMicroscope)rig.Selector.SelectedMicroscope).UniqueID, "fiber1.html");
                Assert.Contains("Cladding", File.ReadAllText(archived));
            }
        }

        // The selector hands the chosen profile and tip (calibration) to the selected microscope and remembers the tip.
        [Fact]
        public void SelectorAppliesProfileAndCalibrationToTheMicroscope()
        {
            using (var rig = new Rig())
            {
                var mpc = rig.Selector;
                Assert.True(Rig.WaitFor(() => mpc.SelectedCalibration != null));
                var mic = mpc.SelectedMicroscope;
                Assert.Same(rig.Profile, mpc.SelectedProfile);
                Assert.Same(rig.Profile, mic.Profile);
                Assert.Equal(new[] { "FBPT-U25M", "FBPT-U12M" }, mpc.AvailableCalibrations.Select(c => c.Name));

                var tip = mpc.AvailableCalibrations[1];
                mpc.SetSelectedCalibration.Execute(tip);
                Assert.True(Rig.WaitFor(() => mpc.SelectedCalibration == tip));
                Assert.Same(tip, mic.Calibration);
                // The selector remembers the tip just after it selects it.
                var tips = rig.Settings.Selections.MicNameToCalsMap;
                Assert.True(Rig.WaitFor(() => tips.ContainsKey(mic.FullName) && tips[mic.FullName][FiberType.Simplex] == "FBPT-U12M"));
            }
        }

        class Rig : IDisposable
        {
            public readonly string Dir = Path.Combine(Path.GetTempPath(), "workflow-" + Guid.NewGuid().ToString("N"));
            public readonly FCMobileSettings Settings = new FCMobileSettings();
            public readonly UnityContainer Container = new UnityContainer();
            public readonly InspectionProfile Profile = InspectionProfile.NewDefaultProfile(MicroscopeType.P5000i);
            public readonly MPCSelector Selector;
            private readonly P5000iSimulator _p5000i = new P5000iSimulator(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fiber_endface.png"));
            private readonly UsbPlug _plug;

            public Rig()
            {
                if (FCProEnvironment.InstallDirectory == null)
                    FCProEnvironment.InstallDirectory = AppDomain.CurrentDomain.BaseDirectory;
                foreach (var licence in new[] { P5000iSimulator.FCMobileLicence, P5000iSimulator.PassFailLicence, P5000iSimulator.USBVideoLicence })
                    _p5000i.SetLicenceActivated(licence, true);
                Settings.Reporting.Folder = Dir;
                Settings.Reporting.Format = ReportFormat.HTML;
                Settings.Reporting.Method = ReportingMethod.Manual;
                Profile.Name = "SM UPC " + Guid.NewGuid().ToString("N");
                Profile.Metadata.IsActive[MicroscopeType.P5000i] = true;
                FCProCore.DB.SaveInspectionProfile(Profile);
                Settings.Selections.MicTypeToProfNameMap[MicroscopeType.P5000i] = Profile.Name;

                var loggers = new NullLoggerFactory();
                var scope = new DictionaryEventScope(loggers);
                Container.RegisterInstance<IEventScope>(scope);
                Container.RegisterInstance<ILoggerFactory>(loggers);
                Container.RegisterInstance(Settings.Selections);
                Container.RegisterInstance(Settings.Reporting);
                Container.RegisterInstance(Settings.Microscope);
                Container.RegisterInstance<ILocationService>(new LocationService(null));
                // The P5000i plugged into the USB stand-in, found as the app finds it: USB CDC streams of SCF bytes. Each rig
                // plugs it in under a new name: one unplugged and plugged again between two polls would go unnoticed.
                new Android.App.Application();
                _plug = new UsbPlug(UsbDeviceDiscovery.UsbManager, _p5000i, "/dev/bus/usb/" + Guid.NewGuid().ToString("N"), 1003, 24857, true, 16384);
                UsbDeviceDiscovery.Start();
                var discovery = new MicroscopeDeviceDiscovery(new DolphinDevInterfaceDiscovery(new SCFBinaryMsgStreamDiscovery(
                    new UsbStreamDiscovery(HardwareIDs.Dolphin, d =>
                    {
                        var stream = new UsbCDCStream(d, UsbDeviceDiscovery.UsbManager);
                        stream.Properties["StreamFormat"] = StreamFormats.SCF;
                        return stream;
                    }))));
                Selector = new MPCSelector(discovery, new ProfileStoreMap(Container), Container, new Notes(), null, scope, loggers,
                    Settings.Selections, Settings.Microscope, new MicroscopeOwnerMap());
                Container.RegisterInstance<ILiveMicroscopeControls>(Selector);
                Assert.True(WaitFor(() => Selector.AvailableMicroscopes.Count() == 1));
                Selector.SetSelectedMicroscope.Execute(Selector.AvailableMicroscopes.Single());
            }

            public static bool WaitFor(Func<bool> condition)
            {
                var deadline = DateTime.Now.AddSeconds(10);
                while (!condition() && DateTime.Now < deadline)
                    Thread.Sleep(50);
                return condition();
            }

            public void Dispose()
            {
                FCProCore.DB.DeleteProfile(Profile);
                _plug.Dispose();
                _p5000i.Dispose();
                if (Directory.Exists(Dir))
                    Directory.Delete(Dir, true);
            }
        }

        class Notes : NotificationServiceBase
        {
            protected override void OnTopBusyMessageChanged() { }
            protected override void OnTopBusyTypeCodeChanged() { }
            protected override void OnIsBusyChanged() { }
            protected override void OnTopErrorMessageChanged() { }
            protected override void OnTopErrorTypeCodeChanged() { }
        }
    }
}
