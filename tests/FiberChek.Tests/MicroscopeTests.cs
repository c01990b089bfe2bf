/*
 * Drives SCFMicroscope against P5000iSimulator in process. SimulatorStream carries bytes between
 * the app's message-stream interface and the device, and OneStream hands that single stream to the
 * discovery chain. The constructor builds a device, stream and microscope for each test, and
 * Dispose tears them down. Every command the app sends is recorded as text, so tests assert on the
 * exact device commands as well as on the microscope's state and results.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.Stubs.Devices;
using Xunit;

namespace FiberChek.Tests
{
    // The microscope model over the P5000i stand-in: found by discovery, live video, magnification, a test's result.
    public class MicroscopeTests : IDisposable
    {
        // The simulator's bytes as the app's byte stream (in process).
        class SimulatorStream : IMessageStream<byte[]>
        {
            readonly P5000iSimulator _device;
            public readonly BlockingCollection<string> Sent = new BlockingCollection<string>();
            public SimulatorStream(P5000iSimulator device)
            {
                _device = device;
                // A background thread polls the device and raises MessageReceived with each
                // non-null read until Dispose sets IsDisposed. As a background thread it doesn't
                // keep the test process alive.
                new Thread(() => { while (!IsDisposed) { var data = _device.Read(100); if (data != null) MessageReceived?.Invoke(this, data); } }) { IsBackground = true }.Start();
            }
            /// <summary>
            /// Each command is recorded as UTF-8 text with carriage returns stripped from both
            /// ends, so tests can match strings such as "VID ON". The bytes are then forwarded to
            /// the device unchanged.
            /// </summary>
            public void Send(byte[] msg) { Sent.Add(System.Text.Encoding.UTF8.GetString(msg).Trim('\r')); _device.Write(msg); }
            public event EventHandler45<byte[]> MessageReceived;
            public event EventHandler Disposed;
            public string ConnectionString { get { return "P5000i-sim"; } }
            public bool Open() { return true; }
            public bool IsOpen { get { return !IsDisposed; } }
            public bool IsDisposed { get; private set; }
            public ConnectionType ConnectionType { get { return ConnectionType.USB; } }
            public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
            /// <summary>
            /// Setting IsDisposed first ends the reading loop and makes IsOpen false before the
            /// device hears it was disconnected.
            /// </summary>
            public void Dispose() { IsDisposed = true; _device.Disconnected(); Disposed?.Invoke(this, EventArgs.Empty); }
        }

        class OneStream : IDiscovery<IMessageStream<byte[]>>
        {
            public IMessageStream<byte[]> Stream;
            /// <summary>
            /// Yields the one stream; its arrival and removal events are never raised.
            /// </summary>
            public IEnumerable<IMessageStream<byte[]>> GetAvailableItems() { return new[] { Stream }; }
            public event EventHandler45<IMessageStream<byte[]>> ItemArrived;
            public event EventHandler45<IMessageStream<byte[]>> ItemRemoved;
        }

        /// <summary>
        /// xUnit creates a new class instance for each test, so this device and every field below
        /// are fresh per test.
        /// </summary>
        readonly P5000iSimulator _device = new P5000iSimulator(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fiber_endface.png"));
        readonly SimulatorStream _stream;
        readonly SCFMicroscope _microscope;

        public MicroscopeTests()
        {
            // Set only while still null, since AppDataDirectory is process-wide and another test
            // class may already have set it.
            if (FCProEnvironment.AppDataDirectory == null)
                FCProEnvironment.AppDataDirectory = Path.Combine(Path.GetTempPath(), "FiberChekTests" + Guid.NewGuid().ToString("N"));
            SCFBinaryMsgStream.IsDiagWindowEnabled = false;
            // Both licences are activated before the stream and discovery exist, so the microscope
            // found below already has them.
            _device.SetLicenceActivated(P5000iSimulator.USBVideoLicence, true);
            _device.SetLicenceActivated(P5000iSimulator.PassFailLicence, true);
            _stream = new SimulatorStream(_device);
            var discovery = new MicroscopeDeviceDiscovery(new DolphinDevInterfaceDiscovery(new OneStream { Stream = _stream }));
            // Single requires the discovery chain to yield exactly one microscope, the one on this
            // stream.
            _microscope = (SCFMicroscope)discovery.GetAvailableItems().Single();
        }

        public void Dispose()
        {
            ((IDisposable)_microscope).Dispose();
            _stream.Dispose();
            _device.Dispose();
        }

        // As the app does: live video first, then the profile, then the test (TST) on the device.
        CombinedInspectionResult RunTest(Action<EVTARA.FIT.FiberChek.Profiles.InspectionProfile> setProfile)
        {
            // The callback edits the default FBPi profile before it is assigned, so the assigned
            // profile already carries the edits. RunInspection must return true, or the test fails
            // inside this helper.
            _microscope.StartVideo();
            var profile = EVTARA.FIT.FiberChek.Profiles.InspectionProfile.NewDefaultProfile(MicroscopeType.FBPi);
            setProfile(profile);
            _microscope.Profile = profile;
            _microscope.TestFinshed += (s, r) => { };
            CombinedInspectionResult result;
            Assert.True(_microscope.RunInspection(out result));
            return result;
        }

        // Live video: frames come, VideoState changes; a magnification change is sent to the device (MAG).
        [Fact]
        public void StartedVideoRaisesFramesAndMagnificationIsSent()
        {
            var frames = new BlockingCollection<IVideoFrameData>();
            var changed = new BlockingCollection<string>();
            _microscope.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            _microscope.NewVideoFrame += frames.Add;

            _microscope.StartVideo();
            IVideoFrameData frame;
            // Waits up to 10 seconds for the first frame before checking the state and the VID ON
            // command.
            Assert.True(frames.TryTake(out frame, 10000));
            Assert.Equal(VideoState.On, _microscope.VideoState);
            Assert.Contains("VideoState", changed);
            Assert.Contains("VID ON", _stream.Sent);

            _microscope.Magnification = MagnificationType.High;
            Assert.Equal(MagnificationType.High, _microscope.Magnification);
            Assert.Contains("Magnification", changed);
            // The property reads back at once, while the recorded MAG command is polled for up to
            // 10 seconds rather than checked once.
            Assert.True(SpinWait.SpinUntil(() => _stream.Sent.Contains("MAG High"), 10000));

            _microscope.StopVideo();
            Assert.Equal(VideoState.Off, _microscope.VideoState);
        }

        // An edited profile, once chosen, is sent to the microscope with its zones and limits, and the device's Test judges
        // by them: with no dirt particle allowed in Contact, the result read back has Contact failing.
        [Fact]
        public void EditedProfileIsSentToTheMicroscope()
        {
            var result = RunTest(p =>
            {
                // The edit goes through a clone that is copied back into p. That leaves p itself
                // with no dirt allowed in zone index 2, which is Contact, the third zone in the
                // summary.
                var edited = p.Clone(true);
                edited.Criteria.Zones[2].MaximumNumDirtParticles = 0;
                p.CopyFrom(edited, true);
            });

            // The zone limit goes out as its own device command, which carries the zone's index 2.
            Assert.Contains("ZON 2 MAXNUMDIRT 0", _stream.Sent);
            Assert.False(result.CombinedEvaluation.PassesAll);
            Assert.Equal(new[] { "Core=Pass", "Cladding=Pass", "Contact=Fail" }, result.Summary.InternalZones.Select(z => z.Name + "=" + z.PassFail));
        }
    }
}
