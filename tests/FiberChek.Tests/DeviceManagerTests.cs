using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Android;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Devices.Android;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.PACU;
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
            // A fresh folder per run makes today's log start empty, so exactly one header and one
            // reading are expected. The folder is deleted at the end.
            var dir = Path.Combine(Path.GetTempPath(), "opmlog-" + Guid.NewGuid().ToString("N"));
            var settings = new FCMobileSettings();
            settings.OPM.LogFileDir = dir;
            settings.OPM.LogFileBaseName = "Site7";
            var scope = new DictionaryEventScope(new NullLoggerFactory());
            new Android.App.Application();
            // Disposing the plug at the end of the block unplugs the meter. The simulated -7.5 dBm
            // is what the logged reading must match within ±0.06.
            using (new UsbPlug(UsbDeviceDiscovery.UsbManager, new MinnowSimulator { InputPowerDBm = -7.5 }, "/dev/bus/usb/002/003", 1003, 8211, false, 64))
            {
                UsbDeviceDiscovery.Start();
                var streams = new UsbHIDStreamDiscovery(OPMHardwareIDs.Minnow, d => new MinnowUsbHIDStream(d));
                var manager = new OPMDeviceManager(new OPMDeviceHostDiscovery(new OPMDevInterfaceDiscovery(streams)), settings.OPM,
                    new UnityContainer(), scope, null, new NullLoggerFactory());
                // The logger attaches itself to the manager, which is checked just below.
                var logger = new ReadingsLogger(manager, settings.OPM, scope, new NullLoggerFactory());
                Assert.True(WaitFor(() => manager.SelectedOPM != null));
                var opm = Assert.Single(manager.AvailableOPMs);
                Assert.Same(logger, manager.ReadingsLogger);
                // Wait for a valid reading before logging, so the logged line carries a real value
                // and 1310 nm.
                Assert.True(WaitFor(() => opm.CurrentReadingValues.ReadingType == ReadingValueType.Valid));
                Assert.Equal(1310, opm.CurrentReadingValues.Wavelength);

                ReadingsLoggedEventArgs logged = null;
                // The handler is set before logging, so the logged event can be checked.
                logger.ReadingsLogged.AddHandler(e => logged = e.Arg);
                logger.CurrentLogNotes = "patch 3";
                logger.LogCurrentReading.ExecuteNow();

                // The log file is named base name + "_" + today's date as yyyyMMdd + ".csv".
                var lines = File.ReadAllLines(Path.Combine(dir, "Site7_" + DateTime.Now.ToString("yyyyMMdd") + ".csv"));
                Assert.Equal(2, lines.Length);
                Assert.StartsWith("Time,", lines[0]);
                Assert.Contains(",1310,", lines[1]);
                // The notes come last, quoted, right after the unit.
                Assert.EndsWith(",dBm,\"patch 3\"", lines[1]);
                Assert.InRange(logged.ReadingValues.Reading, -7.56, -7.44);
                Assert.Equal(1310, logged.ReadingValues.Wavelength);

                opm.SetWavelength.ExecuteNow(1550);
                // Both the meter's wavelength and the wavelength in its readings must follow the
                // change.
                Assert.True(WaitFor(() => opm.Wavelength == 1550 && opm.CurrentReadingValues.Wavelength == 1550));
            }
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Polls every 50 ms for up to 10 s. It returns a final evaluation of the condition, so a
        /// condition that turns true at the deadline still passes.
        /// </summary>
        static bool WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < deadline)
                Thread.Sleep(50);
            return condition();
        }

        // A Pacu Wi-Fi adapter plugged into USB is found as the app finds it (USB CDC streams of SCF bytes, the
        // adapter hosts, the Pacu manager), and the toolbar's indicator shows it, over USB, with its battery in bars;
        // it is hidden again once the adapter is unplugged.
        [Fact]
        public void PacuPluggedInReachesTheIndicatorWithItsBattery()
        {
            SCFBinaryMsgStream.IsDiagWindowEnabled = false;
            var adapter = new PacuSimulator(batteryVolts: 3.95);
            new Android.App.Application();
            // UsbManager is static and shared by the tests, so a GUID path keeps this device apart
            // from the others. The plug is not in a using block because it is disposed mid-test to
            // unplug the adapter.
            var plug = new UsbPlug(UsbDeviceDiscovery.UsbManager, adapter, "/dev/bus/usb/" + Guid.NewGuid().ToString("N"), 5518, 8195, true, 512);
            UsbDeviceDiscovery.Start();
            var streams = new SCFBinaryMsgStreamDiscovery(new UsbStreamDiscovery(HardwareIDs.Pacu, d =>
            {
                var stream = new UsbCDCStream(d, UsbDeviceDiscovery.UsbManager);
                // Each CDC stream is tagged with the SCF format before the SCF discovery wraps it.
                stream.Properties["StreamFormat"] = StreamFormats.SCF;
                return stream;
            }));
            var manager = new PacuDeviceManager(new PacuDevHostDiscovery(streams, new WifiIPAddressWatcher("127.0.0.1")),
                new UnityContainer(), new DictionaryEventScope(new NullLoggerFactory()), new NullLoggerFactory());
            var indicator = new PacuIndicatorVM(manager);
            // Wait for a battery value (non-negative) as well as the connection, so the battery
            // checks below do not race its first report.
            Assert.True(WaitFor(() => indicator.IsConnected && indicator.BatteryValue >= 0));
            Assert.False(indicator.IsWifiConnected);
            // 3.95 V from the adapter shows as 72 and four bars.
            Assert.Equal(72, indicator.BatteryValue);
            Assert.Equal(BatteryLevel._4Bars, indicator.BatteryLevel);
            var pacu = Assert.Single(manager.AvailableDevices);
            Assert.Equal("Pacu", pacu.DisplayName);

            plug.Dispose();
            Assert.True(WaitFor(() => !indicator.IsConnected));
        }

        // The handset restarting after its firmware update is back while its removal still waits on its lost
        // connection (the app's removal of its microscope waits there): it arrives on a stream of its own, not on the old
        // one that its removal then disposes (the app sent the new handset nothing and did not list it again).
        [Fact]
        public void HandsetBackFromItsRestartArrivesOnANewStream()
        {
            new Android.App.Application();
            var handset = new HandsetSimulator(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fiber_endface.png"));
            using (new UsbPlug(UsbDeviceDiscovery.UsbManager, handset, "/dev/bus/usb/" + Guid.NewGuid().ToString("N"), 5518, 8196, true, 16384))
            {
                UsbDeviceDiscovery.Start();
                var streams = new UsbStreamDiscovery(HardwareIDs.Sidewinder, d => new UsbCDCStream(d, UsbDeviceDiscovery.UsbManager));
                // The stream before the restart is taken before the handlers are hooked, so the
                // new one can be told apart from it.
                var before = streams.GetAvailableItems().Single();
                UsbStream arrived = null;
                streams.ItemArrived += (s, stream) => arrived = stream;
                // Only the old stream's removal is held, for 1.5 × RestartMS, which is longer than
                // the restart. The handset is therefore back while its removal is still running.
                streams.ItemRemoved += (s, stream) => Thread.Sleep(stream == before ? 3 * UsbPlug.RestartMS / 2 : 0);
                handset.Write(Encoding.ASCII.GetBytes("\rRST\r"));
                Assert.True(WaitFor(() => arrived != null));
                // Give the held removal of the old stream time to finish. The new stream must
                // still be open after the old one is disposed.
                Thread.Sleep(UsbPlug.RestartMS);
                Assert.NotSame(before, arrived);
                Assert.True(arrived.IsOpen);
            }
        }

        // A Sidewinder handset found on its stream: its app (microscope or power meter) is its logical device mode,
        // and choosing the OPM app tells the handset to switch.
        [Fact]
        public void HandsetLogicalDeviceModeFollowsItsApp()
        {
            SCFBinaryMsgStream.IsDiagWindowEnabled = false;
            var handset = new HandsetStream("/dev/bus/usb/001/007");
            // HandsetStream serves as its own discovery and lists only itself.
            IDiscovery<OrcaHandsetDevHost> discovery = new OrcaDevInterfaceDiscovery(new SCFBinaryMsgStreamDiscovery(handset, null, false));
            var device = new OrcaDevice(Assert.Single(discovery.GetAvailableItems()), new NullLoggerFactory());
            Assert.Equal("Sidewinder", device.DisplayName);
            // The handset's APP setting starts as "PCM".
            Assert.Equal(OrcaLogicalDevice.PCM, device.LogicalDeviceMode);

            device.LogicalDeviceMode = OrcaLogicalDevice.OPM;
            // Switching mode sends the handset "APP OPM", and the handset stores it as its new APP
            // value.
            Assert.Contains("APP OPM", handset.Sent);
            Assert.Equal(OrcaLogicalDevice.OPM, device.LogicalDeviceMode);
            handset.Dispose();
        }

        // A handset's byte stream: each command line "KEY" or "KEY value" is answered "KEY = value" in a device frame
        // ("??line??" for what it does not know).
        class HandsetStream : IMessageStream<byte[]>, IDiscovery<IMessageStream<byte[]>>
        {
            /// <summary>
            /// Only MOD, VER and APP are known. Any other key is answered "??line??".
            /// </summary>
            private readonly Dictionary<string, string> _settings = new Dictionary<string, string> { { "MOD", "Sidewinder" }, { "VER", "1.6.1200.2300" }, { "APP", "PCM" } };
            public readonly List<string> Sent = new List<string>();
            public HandsetStream(string name) { ConnectionString = name; }
            public void Send(byte[] msg)
            {
                var line = Encoding.UTF8.GetString(msg).Trim('\r', '\n', ' ');
                // Send may be called from more than one thread.
                lock (Sent) Sent.Add(line);
                var parts = line.Split(new[] { ' ' }, 2);
                // "KEY value" updates a known key only. An unknown key is never added, so setting
                // it also gets "??line??".
                if (parts.Length == 2 && _settings.ContainsKey(parts[0])) _settings[parts[0]] = parts[1];
                string value;
                var text = _settings.TryGetValue(parts[0], out value) ? parts[0] + " = " + value : "??" + line + "??";
                var data = Encoding.UTF8.GetBytes(text);
                // Frame layout: an 8-byte start marker, the data length as 4 bytes in machine byte
                // order, the data, then an 8-byte end marker. For "MOD = Sidewinder" (16 bytes)
                // the frame is 8 + 4 + 16 + 8 = 36 bytes.
                var frame = Encoding.ASCII.GetBytes("\\\\--000N").Concat(BitConverter.GetBytes(data.Length)).Concat(data)
                    .Concat(Encoding.ASCII.GetBytes("--//000N")).ToArray();
                // The reply is raised on the thread pool, so it arrives after Send has returned
                // rather than inside it.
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
