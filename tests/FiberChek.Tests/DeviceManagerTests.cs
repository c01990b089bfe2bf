using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Devices.Android;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.PACU;
using EVTARA.FIT.Applications.Commanding;
using System.Collections.ObjectModel;
using System.ComponentModel;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Stubs.Devices;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.USBPowerMeter;
using Unity;
using Xunit;

namespace FiberChek.Tests
{
    public class DeviceManagerTests
    {
        // The OPM tab: a Minnow plugged into USB is found by the app's own USB chain and selected, its readings run,
        // "log" appends the current one to today's log, and a stored wavelength chosen is set on the meter.
        [Fact]
        public void OPMManagerSelectsTheMeterLogsItsReadingsAndSetsTheWavelength()
        {
            var dir = Path.Combine(Path.GetTempPath(), "opmlog-" + Guid.NewGuid().ToString("N"));
            var settings = new FCMobileSettings();
            settings.OPM.LogFileDir = dir;
            settings.OPM.LogFileBaseName = "Site7";
            var scope = new DictionaryEventScope(new NullLoggerFactory());
            new Android.App.Application();
            using (new UsbPlug(UsbDeviceDiscovery.UsbManager, new MinnowSimulator { InputPowerDBm = -7.5 }, "/dev/bus/usb/002/003", 1003, 8211, false, 64))
            {
                UsbDeviceDiscovery.Start();
                var streams = new UsbHIDStreamDiscovery(OPMHardwareIDs.Minnow, d => new MinnowUsbHIDStream(d));
                var manager = new OPMDeviceManager(new OPMDeviceHostDiscovery(new OPMDevInterfaceDiscovery(streams)), settings.OPM,
                    new UnityContainer(), scope, null, new NullLoggerFactory());
                var logger = new ReadingsLogger(manager, settings.OPM, scope, new NullLoggerFactory());
                Assert.True(WaitFor(() => manager.SelectedOPM != null));
                var opm = Assert.Single(manager.AvailableOPMs);
                Assert.Same(logger, manager.ReadingsLogger);
                Assert.True(WaitFor(() => opm.CurrentReadingValues.ReadingType == ReadingValueType.Valid));
                Assert.Equal(1310, opm.CurrentReadingValues.Wavelength);

                ReadingsLoggedEventArgs logged = null;
                logger.ReadingsLogged.AddHandler(e => logged = e.Arg);
                logger.CurrentLogNotes = "patch 3";
                logger.LogCurrentReading.ExecuteNow();

                var lines = File.ReadAllLines(Path.Combine(dir, "Site7_" + DateTime.Now.ToString("yyyyMMdd") + ".csv"));
                Assert.Equal(2, lines.Length);
                Assert.StartsWith("Time,", lines[0]);
                Assert.Contains(",1310,", lines[1]);
                Assert.EndsWith(",dBm,\"patch 3\"", lines[1]);
                Assert.InRange(logged.ReadingValues.Reading, -7.56, -7.44);
                Assert.Equal(1310, logged.ReadingValues.Wavelength);

                opm.SetWavelength.ExecuteNow(1550);
                Assert.True(WaitFor(() => opm.Wavelength == 1550 && opm.CurrentReadingValues.Wavelength == 1550));
            }
            Directory.Delete(dir, true);
        }

        static bool WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < deadline)
                Thread.Sleep(50);
            return condition();
        }

        // The toolbar's Wi-Fi adapter indicator follows the adapters present: shown with one bar per started fifth of
        // the charge while one is there, hidden when it leaves.
        [Fact]
        public void PacuIndicatorShowsTheAdapterBatteryInBars()
        {
            var adapters = new ObservableCollection<IPacuDevice>();
            var manager = new FakePacuManager { AvailableDevices = new ReadOnlyObservableCollection<IPacuDevice>(adapters) };
            var indicator = new PacuIndicatorVM(manager);
            Assert.False(indicator.IsConnected);

            var adapter = new FakePacu { BatteryLevel = 41, ConnectionType = ConnectionType.TCP };
            adapters.Add(adapter);
            Assert.True(indicator.IsConnected);
            Assert.True(indicator.IsWifiConnected);
            Assert.Equal(BatteryLevel._3Bars, indicator.BatteryLevel);
            Assert.Equal(41, indicator.BatteryValue);

            var changed = new List<string>();
            indicator.PropertyChanged += (o, e) => changed.Add(e.PropertyName);
            adapter.SetBattery(100);
            Assert.Equal(new[] { "BatteryLevel" }, changed);
            Assert.Equal(BatteryLevel._5Bars, indicator.BatteryLevel);

            adapters.Remove(adapter);
            Assert.False(indicator.IsConnected);
            Assert.Equal(BatteryLevel._0Bars, indicator.BatteryLevel);
        }

        class FakePacuManager : IPacuDeviceManager
        {
            public ReadOnlyObservableCollection<IPacuDevice> AvailableDevices { get; set; }
            public ICATCommand<IPacuDevice> SetupDevice { get { return null; } }
        }

        class FakePacu : IPacuDevice
        {
            public void SetBattery(int percent) { BatteryLevel = percent; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BatteryLevel")); }
            public event PropertyChangedEventHandler PropertyChanged;
            public string DisplayName { get; set; }
            public string SerialNumber { get; set; }
            public string Label { get; set; }
            public string HardwareVersion { get; set; }
            public string HardwareAssembly { get; set; }
            public ConnectionType ConnectionType { get; set; }
            public Version CurrentFirmwareVersion { get; set; }
            public Version LatestFirmwareVersion { get; set; }
            public EVTARA.FIT.SmartClassFiber.FirmwareResult UpdateFirmware() { return EVTARA.FIT.SmartClassFiber.FirmwareResult.Success; }
            public void Reset() { }
            public int BatteryLevel { get; set; }
            public double BatteryLevelVolts { get; set; }
            public EVTARA.FIT.FiberChek.Application.ORCA.BatteryStatus? BatteryStatus { get; set; }
            public EVTARA.FIT.SmartClassFiber.AutoOffTime? AutoOffOnBattery { get; set; }
            public EVTARA.FIT.SmartClassFiber.AutoOffTime? AutoOffOnPower { get; set; }
        }

        // A Sidewinder handset found on its stream: its app (microscope or power meter) is its logical device mode,
        // and choosing the OPM app tells the handset to switch.
        [Fact]
        public void HandsetLogicalDeviceModeFollowsItsApp()
        {
            SCFBinaryMsgStream.IsDiagWindowEnabled = false;
            var handset = new HandsetStream("/dev/bus/usb/001/007");
            IDiscovery<OrcaHandsetDevHost> discovery = new OrcaDevInterfaceDiscovery(new SCFBinaryMsgStreamDiscovery(handset, null, false));
            var device = new OrcaDevice(Assert.Single(discovery.GetAvailableItems()), new NullLoggerFactory());
            Assert.Equal("Sidewinder", device.DisplayName);
            Assert.Equal(OrcaLogicalDevice.PCM, device.LogicalDeviceMode);

            device.LogicalDeviceMode = OrcaLogicalDevice.OPM;
            Assert.Contains("APP OPM", handset.Sent);
            Assert.Equal(OrcaLogicalDevice.OPM, device.LogicalDeviceMode);
            handset.Dispose();
        }

        // A handset's byte stream: each command line "KEY" or "KEY value" is answered "KEY = value" in a device frame
        // ("??line??" for what it does not know).
        class HandsetStream : IMessageStream<byte[]>, IDiscovery<IMessageStream<byte[]>>
        {
            private readonly Dictionary<string, string> _settings = new Dictionary<string, string> { { "MOD", "Sidewinder" }, { "VER", "1.6.1200.2300" }, { "APP", "PCM" } };
            public readonly List<string> Sent = new List<string>();
            public HandsetStream(string name) { ConnectionString = name; }
            public void Send(byte[] msg)
            {
                var line = Encoding.UTF8.GetString(msg).Trim('\r', '\n', ' ');
                lock (Sent) Sent.Add(line);
                var parts = line.Split(new[] { ' ' }, 2);
                if (parts.Length == 2 && _settings.ContainsKey(parts[0])) _settings[parts[0]] = parts[1];
                string value;
                var text = _settings.TryGetValue(parts[0], out value) ? parts[0] + " = " + value : "??" + line + "??";
                var data = Encoding.UTF8.GetBytes(text);
                var frame = Encoding.ASCII.GetBytes("\\\\--000N").Concat(BitConverter.GetBytes(data.Length)).Concat(data)
                    .Concat(Encoding.ASCII.GetBytes("--//000N")).ToArray();
                ThreadPool.QueueUserWorkItem(o => MessageReceived?.Invoke(this, frame));
            }
            public event EventHandler45<byte[]> MessageReceived;
            public event EventHandler Disposed;
            public string ConnectionString { get; private set; }
            public bool Open() { return true; }
            public bool IsOpen { get { return !IsDisposed; } }
            public bool IsDisposed { get; private set; }
            public ConnectionType ConnectionType { get { return ConnectionType.USB; } }
            public IDictionary<string, object> Properties { get; } = new Dictionary<string, object> { { "StreamFormat", "SCF" } };
            public void Dispose() { IsDisposed = true; Disposed?.Invoke(this, EventArgs.Empty); }

            public IEnumerable<IMessageStream<byte[]>> GetAvailableItems() { return new[] { this }; }
            public event EventHandler45<IMessageStream<byte[]>> ItemArrived;
            public event EventHandler45<IMessageStream<byte[]>> ItemRemoved;
        }
    }
}
