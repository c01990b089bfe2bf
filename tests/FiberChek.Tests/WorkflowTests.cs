using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.LocationService;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Calibrations;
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
                // The workflow takes the rig's container and selector, so it works on the
                // microscope the rig selected.
                var workflow = new QuickTestWorkflow(rig.Container, rig.Selector, new InfoFileStore(rig.Dir), new Notes(), null);
                // The manager is built on the workflow and not kept, because the test only reads
                // the workflow.
                new InspectionWorkflowManager(workflow);
                // Activating the workflow starts it in Test mode. Test only becomes executable
                // once the microscope is ready, which is waited for.
                workflow.IsActive = true;
                Assert.Equal(QuickTestMode.Test, workflow.Mode);
                Assert.True(Rig.WaitFor(() => workflow.TestFiber.CanExecute));

                workflow.TestFiber.Execute();
                Assert.True(Rig.WaitFor(() => workflow.IsInspected));
                var result = workflow.LastInspectionResult;
                Assert.Equal(ErrorCode.Inspection_Pass, result.InspectionCode);
                var zones = result.CombinedEvaluation.Zones;
                Assert.Equal(new[] { "Core", "Cladding", "Contact" }, zones.Select(z => z.Name));
                // The overall result must agree with all three zones passing.
                Assert.Equal(zones.All(z => z.PassesAll), result.CombinedEvaluation.PassesAll);
                Assert.Same(result, workflow.InspectionDocumentModel.SourceInspectionResult);
                Assert.NotNull(workflow.EndfaceDocumentModel.SelectedImage);

                workflow.SaveReport.Param1 = "fiber1.html";
                workflow.SaveReport.Execute();
                Assert.True(Rig.WaitFor(() => workflow.IsArchived));
                // Reports are archived in the report folder, under a subfolder named by the
                // microscope's UniqueID.
                var archived = Path.Combine(rig.Dir, ((SCFMicroscope)rig.Selector.SelectedMicroscope).UniqueID, "fiber1.html");
                Assert.Contains("Cladding", File.ReadAllText(archived));
            }
        }

        // The factory profile (IEC 61300-3-35's limits for single-mode PC) passes the microscope's clean end face; with the
        // end face that has a defect in the core under the microscope, the next Test fails it on the core.
        [Fact]
        public void FactoryProfilePassesACleanEndfaceAndFailsACoreDefect()
        {
            // The profile comes from the app's built-in DefaultProfile resource instead of a new
            // default one.
            using (var rig = new Rig(true, new InspectionProfile(new MemoryStream(EVTARA.FIT.FiberChek.Properties.Resources.DefaultProfile))))
            {
                var workflow = new QuickTestWorkflow(rig.Container, rig.Selector, new InfoFileStore(rig.Dir), new Notes(), null);
                new InspectionWorkflowManager(workflow);
                workflow.IsActive = true;
                Assert.True(Rig.WaitFor(() => workflow.TestFiber.CanExecute));
                workflow.TestFiber.Execute();
                Assert.True(Rig.WaitFor(() => workflow.IsInspected));
                Assert.True(workflow.LastInspectionResult.CombinedEvaluation.PassesAll);

                // The simulator now serves the image with the core defect. GoLive returns to live
                // video, and the next Test runs only once the view is live and Test is executable
                // again.
                rig.P5000i.ShowEndface(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fiber_endface_core_defect.png"));
                workflow.GoLive.Execute();
                Assert.True(Rig.WaitFor(() => workflow.IsLive && workflow.TestFiber.CanExecute));
                workflow.TestFiber.Execute();
                Assert.True(Rig.WaitFor(() => workflow.IsInspected));
                var result = workflow.LastInspectionResult;
                Assert.False(result.CombinedEvaluation.PassesAll);
                // The summary lists the internal zones in this order, and only Core fails.
                Assert.Equal(new[] { "Core=Fail", "Cladding=Pass", "Contact=Pass" }, result.Summary.InternalZones.Select(z => z.Name + "=" + z.PassFail));
            }
        }

        // Without the device's pass/fail licence the quick test's Test can't run, though the view is live with its tip and
        // profile; the licensing page's activation code is refused by the device, and its licence stays off.
        [Fact]
        public void TestNeedsThePassFailLicenceAndAnActivationCodeIsRefused()
        {
            // Only the video licence is active.
            using (var rig = new Rig(false))
            {
                var workflow = new QuickTestWorkflow(rig.Container, rig.Selector, new InfoFileStore(rig.Dir), new Notes(), null);
                new InspectionWorkflowManager(workflow);
                workflow.IsActive = true;
                // Live video, a tip and a profile are all in place, so the Test refusal below
                // comes from the licence alone.
                Assert.True(Rig.WaitFor(() => workflow.IsLive && rig.Selector.SelectedCalibration != null && rig.Selector.SelectedProfile != null));
                Assert.False(workflow.TestFiber.CanExecute);

                var licensing = new LicensingSetup((SCFMicroscope)rig.Selector.SelectedMicroscope, rig.Container.Resolve<IEventScope>(), new NullLoggerFactory());
                // The simulator refuses this code, so the unlock returns false and the licence
                // stays off.
                Assert.False(licensing.UnlockFCMobile("1234-5678-9ABC"));
                Assert.False(licensing.IsFCMobileEnabled);
            }
        }

        // The selector hands the chosen profile and tip (calibration) to the selected microscope and remembers the tip.
        [Fact]
        public void SelectorAppliesProfileAndCalibrationToTheMicroscope()
        {
            using (var rig = new Rig())
            {
                var mpc = rig.Selector;
                // A tip is applied some time after the microscope is selected, so the test waits
                // for one.
                Assert.True(Rig.WaitFor(() => mpc.SelectedCalibration != null));
                var mic = mpc.SelectedMicroscope;
                Assert.Same(rig.Profile, mpc.SelectedProfile);
                Assert.Same(rig.Profile, mic.Profile);
                // The simulator offers these two tips, in this order.
                Assert.Equal(new[] { "FBPT-U25M", "FBPT-U12M" }, mpc.AvailableCalibrations.Select(c => c.Name));

                var tip = mpc.AvailableCalibrations[1];
                // The selection lands later, so the wait below lasts until the selector shows the
                // new tip.
                mpc.SetSelectedCalibration.Execute(tip);
                Assert.True(Rig.WaitFor(() => mpc.SelectedCalibration == tip));
                Assert.Same(tip, mic.Calibration);
                // The choice is also stored in the settings, keyed by the microscope's FullName
                // and then by fiber type.
                Assert.True(Rig.WaitFor(() => rig.Settings.Selections.MicNameToCalsMap[mic.FullName][FiberType.Simplex] == "FBPT-U12M"));
            }
        }

        // Device setup > tips: a file holding two tips of the same name for this microscope imports both, the second renamed.
        [Fact]
        public void ImportedTipsOfTheSameNameAreBothAdded()
        {
            using (var rig = new Rig())
            {
                Assert.True(Rig.WaitFor(() => rig.Selector.SelectedCalibration != null));
                var mic = (MicroscopeBase)rig.Selector.SelectedMicroscope;
                // A renamed copy of the selected tip serves as both entries of the imported file.
                var tip = rig.Selector.SelectedCalibration.Clone();
                tip.Name = "Site Tip";
                var path = Path.Combine(rig.Dir, "tips.xml");
                Directory.CreateDirectory(rig.Dir);
                // Two identical tip elements under one Microscope element make the names clash.
                new XElement("Calibrations", new XElement("Microscope", tip.ToXElement(), tip.ToXElement())).Save(path);
                // The file dialog answers with tips.xml and the chooser takes every tip offered,
                // so the import runs without UI.
                rig.Container.RegisterInstance<IFileDialogService>(new OpenFileDialog(path));
                rig.Container.RegisterInstance<IItemsChooserView<Calibration>>(new ChooseAll());
                var setup = new CalibrationsSetup(mic, new CalibrationChooser(), new LocalizedString("Tips"), rig.Container, null,
                    new RuntimePropertyScope(), new Notes(), rig.Container.Resolve<IEventScope>(), new NullLoggerFactory());

                setup.ImportCalibrations.ExecuteNow();
                // Imported tips can land on either side of the chooser, so both sides are
                // searched. Sorted by name, the clash shows as "Site Tip" and "Site Tip (2)".
                Assert.Equal(new[] { "Site Tip", "Site Tip (2)" },
                    setup.Chooser.LeftItems.Concat(setup.Chooser.RightItems).Select(c => c.Name).Where(n => n.StartsWith("Site Tip")).OrderBy(n => n));
            }
        }

        // A tip picked is in the settings the app writes back on each change, and read back from them at the next start.
        [Fact]
        public void PickedTipSurvivesTheSettingsSaveAndLoad()
        {
            using (var rig = new Rig())
            {
                var path = Path.Combine(rig.Dir, "FCMobileSettings.xml");
                Directory.CreateDirectory(rig.Dir);
                // The app's write-back on each change is imitated here. Saving and reading lock on
                // the same path string, so a read never meets a half-written file.
                rig.Settings.SettingChanged += (s, e) => { lock (path) rig.Settings.ToXElement().Save(path); };
                Assert.True(Rig.WaitFor(() => rig.Selector.SelectedCalibration != null));
                rig.Selector.SetSelectedCalibration.Execute(rig.Selector.AvailableCalibrations[1]);

                Func<string> savedTip = () =>
                {
                    lock (path)
                        return File.Exists(path) ? new FCMobileSettings(path).Selections.MicNameToCalsMap.Get(rig.Selector.SelectedMicroscope.FullName).Get(FiberType.Simplex) : null;
                };
                Assert.True(Rig.WaitFor(() => savedTip() == "FBPT-U12M"));
            }
        }

        class Rig : IDisposable
        {
            /// <summary>
            /// A new temp folder is used per rig; it serves as the report folder and is deleted on
            /// Dispose.
            /// </summary>
            public readonly string Dir = Path.Combine(Path.GetTempPath(), "workflow-" + Guid.NewGuid().ToString("N"));
            public readonly FCMobileSettings Settings = new FCMobileSettings();
            public readonly UnityContainer Container = new UnityContainer();
            public readonly InspectionProfile Profile;
            public readonly MPCSelector Selector;
            /// <summary>
            /// The simulator shows this end-face image until ShowEndface changes it.
            /// </summary>
            public readonly P5000iSimulator P5000i = new P5000iSimulator(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fiber_endface.png"));
            private readonly UsbPlug _plug;
            // Disposed with the rig, so that its microscope chain doesn't take the next rig's device too.
            private readonly UsbStreamDiscovery _usb;

            // Licensed: the microscope's three licences activated; else only its video one. The profile: a new one by default.
            public Rig(bool licensed = true, InspectionProfile profile = null)
            {
                // Without a profile, a new default one for the P5000i is used.
                Profile = profile ?? InspectionProfile.NewDefaultProfile(MicroscopeType.P5000i);
                if (FCProEnvironment.InstallDirectory == null)
                    FCProEnvironment.InstallDirectory = AppDomain.CurrentDomain.BaseDirectory;
                // Each of the three licences is set, so the USB video one is always active and the
                // other two follow licensed.
                foreach (var licence in new[] { P5000iSimulator.FCMobileLicence, P5000iSimulator.PassFailLicence, P5000iSimulator.USBVideoLicence })
                    P5000i.SetLicenceActivated(licence, licensed || licence == P5000iSimulator.USBVideoLicence);
                Settings.Reporting.Folder = Dir;
                Settings.Reporting.Format = ReportFormat.HTML;
                Settings.Reporting.Method = ReportingMethod.Manual;
                // The name is made unique because the profile is saved in the shared FCProCore.DB
                // and deleted again in Dispose. The selections map below points the P5000i at the
                // profile by that name.
                Profile.Name = "SM UPC " + Guid.NewGuid().ToString("N");
                Profile.Metadata.IsActive[MicroscopeType.P5000i] = true;
                FCProCore.DB.SaveInspectionProfile(Profile);
                Settings.Selections.MicTypeToProfNameMap[MicroscopeType.P5000i] = Profile.Name;

                var loggers = new NullLoggerFactory();
                var scope = new DictionaryEventScope(loggers);
                Container.RegisterInstance<IEventScope>(scope);
                Container.RegisterInstance<ILoggerFactory>(loggers);
                // Registered instances make anything resolving these types get these same settings
                // objects, so changes are shared.
                Container.RegisterInstance(Settings.Selections);
                Container.RegisterInstance(Settings.Reporting);
                Container.RegisterInstance(Settings.Microscope);
                Container.RegisterInstance<ILocationService>(new LocationService(null));
                // The P5000i plugged into the USB stand-in, found as the app finds it: USB CDC streams of SCF bytes. Each rig
                // plugs it in under a new name: one unplugged and plugged again between two polls would go unnoticed.
                new Android.App.Application();
                _plug = new UsbPlug(UsbDeviceDiscovery.UsbManager, P5000i, "/dev/bus/usb/" + Guid.NewGuid().ToString("N"), 1003, 24857, true, 16384);
                UsbDeviceDiscovery.Start();
                // Only devices matching HardwareIDs.Dolphin become streams. Each is a USB CDC
                // stream marked with the SCF format in its Properties.
                _usb = new UsbStreamDiscovery(HardwareIDs.Dolphin, d =>
                {
                    var stream = new UsbCDCStream(d, UsbDeviceDiscovery.UsbManager);
                    stream.Properties["StreamFormat"] = StreamFormats.SCF;
                    return stream;
                });
                // Each discovery wraps the one before it, from the USB streams up to microscopes.
                var discovery = new MicroscopeDeviceDiscovery(new DolphinDevInterfaceDiscovery(new SCFBinaryMsgStreamDiscovery(_usb)));
                Selector = new MPCSelector(discovery, new ProfileStoreMap(Container), Container, new Notes(), null, scope, loggers,
                    Settings.Selections, Settings.Microscope, new MicroscopeOwnerMap());
                // Registered only after the selector exists, since the selector itself is the
                // instance.
                Container.RegisterInstance<ILiveMicroscopeControls>(Selector);
                // The constructor returns only after exactly one microscope is found and selected.
                // After 10 s without one, WaitFor's false result fails the assertion.
                Assert.True(WaitFor(() => Selector.AvailableMicroscopes.Count() == 1));
                Selector.SetSelectedMicroscope.Execute(Selector.AvailableMicroscopes.Single());
            }

            public static bool WaitFor(Func<bool> condition)
            {
                // Polls every 50 ms for up to 10 s and checks once more at the end, so a condition
                // met at the deadline still counts. The result is false only if that last check
                // fails.
                var deadline = DateTime.Now.AddSeconds(10);
                while (!condition() && DateTime.Now < deadline)
                    Thread.Sleep(50);
                return condition();
            }

            public void Dispose()
            {
                // The profile is removed from the shared database first. The folder is deleted
                // only if a test created it.
                FCProCore.DB.DeleteProfile(Profile);
                _usb.Dispose();
                _plug.Dispose();
                P5000i.Dispose();
                if (Directory.Exists(Dir))
                    Directory.Delete(Dir, true);
            }
        }

        class Notes : NotificationServiceBase
        {
            /// <summary>
            /// Busy and error notifications are ignored.
            /// </summary>
            protected override void OnTopBusyMessageChanged() { }
            protected override void OnTopBusyTypeCodeChanged() { }
            protected override void OnIsBusyChanged() { }
            protected override void OnTopErrorMessageChanged() { }
            protected override void OnTopErrorTypeCodeChanged() { }
        }

        class OpenFileDialog : IFileDialogService
        {
            private readonly string _path;
            public OpenFileDialog(string path) { _path = path; }
            /// <summary>
            /// Any open dialog answers with the given path, while save and folder dialogs give
            /// null.
            /// </summary>
            public string GetOpenFilePath() { return _path; }
            public string GetOpenFilePath(FileDialogParams @params) { return _path; }
            public string GetSaveFilePath() { return null; }
            public string GetSaveFilePath(FileDialogParams @params) { return null; }
            public string[] GetOpenFilePaths() { return new[] { _path }; }
            public string[] GetOpenFilePaths(FileDialogParams @params) { return new[] { _path }; }
            public string ChooseFolder() { return null; }
        }

        class ChooseAll : IItemsChooserView<Calibration>
        {
            public bool Show(string caption, bool initiallySelectAll, IEnumerable<Calibration> itemsToSelect, out IEnumerable<Calibration> selectedItems)
            {
                // Every tip offered is selected, and returning true reports the choice as
                // accepted.
                selectedItems = itemsToSelect;
                return true;
            }
        }
    }
}
