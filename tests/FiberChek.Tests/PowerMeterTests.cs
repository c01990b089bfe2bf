using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.USBPowerMeter;
using Xunit;

namespace FiberChek.Tests
{
    // The USB "Minnow" power meter through 014's own discovery, device interface, message processor and host,
    // over a fake HID byte stream that answers the 8-byte reports.
    public class PowerMeterTests
    {
        // Serial number 01..07 and challenge 10 20 30 40 give this unlock response.
        static readonly byte[] UnlockReport = { 0x82, 0x21, 0x36, 0x25, 0x14, 0x43, 0x32, 0x47 };

        [Fact]
        public void HostUnlocksWithTheResponseToTheChallenge()
        {
            var minnow = new FakeMinnow();
            var host = Connect(minnow);

            // Checked right after Connect returns, so the unlock exchange has to finish during
            // discovery.
            Assert.Contains(minnow.Sent, r => r.SequenceEqual(UnlockReport));
            Assert.True(host.IsUnlocked);
        }

        [Fact]
        public void DisposingTheHostClosesTheStream()
        {
            var minnow = new FakeMinnow();
            var host = Connect(minnow);
            bool closed = false;
            minnow.Disposed += (s, e) => closed = true;

            host.Dispose();

            Assert.True(closed);
        }

        // A reading comes in two reports (11, then 12); the reading is in dBm unless the report says ref (dB) mode.
        [Fact]
        public void ReadingReportsBecomeAReadingWithWavelengthAndUnits()
        {
            var minnow = new FakeMinnow();
            var host = Connect(minnow);
            var readings = new BlockingCollection<IReadingValues>();
            // Readings may arrive on another thread, so they are queued and taken with a timeout.
            host.ReadingReceived += readings.Add;

            minnow.Raise(0x11, 0x01, 25, 5, 12, 34, 56, 0);
            // The bytes 0x05, 0x1E, high byte first, are 5 * 256 + 30 = 1310, the wavelength
            // asserted below.
            minnow.Raise(0x12, 3, 0x05, 0x1E, 0, 0, 0, 0);

            IReadingValues reading;
            Assert.True(readings.TryTake(out reading, 5000));
            Assert.Equal(-12.3456, reading.Reading, 4);
            Assert.Equal(1310, reading.Wavelength);
            Assert.False(reading.IsRefMode);
            Assert.False(reading.IsWattsMode);
            Assert.Equal(ReadingValueType.Valid, reading.ReadingType);
            Assert.Equal(DeviceType.MP_60, host.DeviceType);
            Assert.Equal(1310, host.Wavelength);
        }

        [Fact]
        public void SettingTheWavelengthSendsItHighByteFirst()
        {
            var minnow = new FakeMinnow();
            var host = Connect(minnow);

            // 1550 is 6 * 256 + 14, so the report is expected to carry 0x06 then 0x0E after the
            // 0x20 code.
            host.Wavelength = 1550;

            Assert.True(minnow.WaitSent(r => r[0] == 0x20).SequenceEqual(new byte[] { 0x20, 0x06, 0x0E }));
            int wavelength;
            Assert.True(host.GetWavelength(out wavelength));
            Assert.Equal(1550, wavelength);
        }

        // The list spans the 26, 27 and 28 reports; deleting the active wavelength selects the next one stored.
        [Fact]
        public void StoredWavelengthsAreReadFromThreeReports()
        {
            var minnow = new FakeMinnow();
            var host = Connect(minnow);
            int active;
            // The fake starts at 1310, the wavelength deleted below.
            host.GetWavelength(out active);

            IList<int> wavelengths;
            Assert.True(host.GetStoredWavelengths(2000, out wavelengths));
            // Read high byte first, the count 4 is followed by 0x0352 = 850, 0x0514 = 1300, 0x051E
            // = 1310 and 0x060E = 1550.
            Assert.Equal(new[] { 850, 1300, 1310, 1550 }, wavelengths);

            Assert.True(host.DelStoredWavelength(1310));
            // WaitSent consumes the reports it passes over, so the 0x20 report must be sent after
            // the 0x24 delete. It selects 1550, the entry after 1310.
            Assert.True(minnow.WaitSent(r => r[0] == 0x24).SequenceEqual(new byte[] { 0x24, 0x05, 0x1E }));
            Assert.True(minnow.WaitSent(r => r[0] == 0x20).SequenceEqual(new byte[] { 0x20, 0x06, 0x0E }));
        }

        static OPMDeviceHost Connect(FakeMinnow minnow)
        {
            var discovery = new OPMDeviceHostDiscovery(new OPMDevInterfaceDiscovery(minnow));
            // Single requires exactly one host; the fake's discovery offers only itself.
            return discovery.GetAvailableItems().Single();
        }

        // A Minnow on a HID stream, found by a discovery of its own: answers each request report as the device does.
        class FakeMinnow : IMessageStream<byte[]>, IDiscovery<IMessageStream<byte[]>>
        {
            /// <summary>
            /// Every report the host sends, kept in order for the asserts and for WaitSent.
            /// </summary>
            public readonly BlockingCollection<byte[]> Sent = new BlockingCollection<byte[]>();
            /// <summary>
            /// Current wavelength: set by 0x20 reports, returned by 0x21.
            /// </summary>
            private int _wavelength = 1310;

            public void Send(byte[] report)
            {
                Sent.Add(report);
                switch (report[0])
                {
                    // Serial number 1 to 7, which the unlock response depends on.
                    case 0x80: Raise(0x80, 1, 2, 3, 4, 5, 6, 7); break;
                    // The challenge bytes the unlock response is computed from.
                    case 0x81: Raise(0x81, 0x10, 0x20, 0x30, 0x40, 0, 0, 0); break;
                    // Replies 1 only to the exact expected unlock report, so a wrong response
                    // leaves the host locked.
                    case 0x82: Raise(0x82, (byte)(report.SequenceEqual(UnlockReport) ? 1 : 0)); break;
                    case 0x72: Raise(0x72, (byte)DeviceType.MP_60); break;
                    // High byte first: 0x06, 0x0E gives 1550. No reply is raised.
                    case 0x20: _wavelength = (report[1] << 8) + report[2]; break;
                    case 0x21: Raise(0x21, (byte)(_wavelength >> 8), (byte)_wavelength); break;
                    case 0x24: Raise(0x24, 1); break;
                    // One request is answered by three reports in a row, the first holding the
                    // count and the first wavelengths.
                    case 0x26:
                        Raise(0x26, 4, 0x03, 0x52, 0x05, 0x14, 0x05, 0x1E);
                        Raise(0x27, 0x06, 0x0E, 0, 0, 0, 0, 0);
                        Raise(0x28, 0, 0, 0, 0, 0, 0, 0);
                        break;
                }
            }

            /// <summary>
            /// Takes reports in order and drops those that do not match. After 5 seconds with
            /// nothing new, it returns an empty array, so a SequenceEqual assert fails instead of
            /// hanging.
            /// </summary>
            public byte[] WaitSent(Func<byte[], bool> match)
            {
                byte[] report;
                while (Sent.TryTake(out report, 5000))
                    if (match(report))
                        return report;
                return new byte[0];
            }

            /// <summary>
            /// Raised on the caller's thread, so replies to Send reach the host before Send
            /// returns.
            /// </summary>
            public void Raise(params byte[] report) { MessageReceived?.Invoke(this, report); }
            public event EventHandler45<byte[]> MessageReceived;
            public event EventHandler Disposed;
            public string ConnectionString { get { return "/dev/bus/usb/001/002"; } }
            public bool Open() { return true; }
            public bool IsOpen { get { return true; } }
            public bool IsDisposed { get { return false; } }
            public ConnectionType ConnectionType { get { return ConnectionType.USB; } }
            public IDictionary<string, object> Properties { get; } = new Dictionary<string, object> { { "StreamFormat", "Minnow" } };
            /// <summary>
            /// Only raises Disposed, which the disposal test watches to see the host close the
            /// stream.
            /// </summary>
            public void Dispose() { Disposed?.Invoke(this, EventArgs.Empty); }

            public IEnumerable<IMessageStream<byte[]>> GetAvailableItems() { return new[] { this }; }
            public event EventHandler45<IMessageStream<byte[]>> ItemArrived;
            public event EventHandler45<IMessageStream<byte[]>> ItemRemoved;
        }
    }
}
