using Android.Hardware.Usb;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Adapters;
using EVTARA.FIT.Communication.Android;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Devices.Android;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace FiberChek.Tests
{
    public class CommunicationTests
    {
        /// <summary>
        /// Raise plays the connected peer by firing MessageReceived, while Send only records the
        /// message; the stream always reports itself open and never disposed.
        /// </summary>
        class LoopStream : IMessageStream<string>
        {
            public readonly List<string> Sent = new List<string>();
            public void Raise(string msg) { MessageReceived?.Invoke(this, msg); }
            public void Send(string msg) { Sent.Add(msg); }
            public event EventHandler45<string> MessageReceived;
            public event EventHandler Disposed;
            public string ConnectionString { get { return "loop"; } }
            public bool Open() { return true; }
            public bool IsOpen { get { return true; } }
            public bool IsDisposed { get { return false; } }
            public ConnectionType ConnectionType { get { return ConnectionType.None; } }
            public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
            public void Dispose() { Disposed?.Invoke(this, EventArgs.Empty); }
        }

        // The device message logger and the microscope share one connection through the router.
        [Fact]
        public void RouterPassesOnlyItsInputAndSendsOnlyToItsOutput()
        {
            var a = new LoopStream();
            var b = new LoopStream();
            var router = new StreamRouter<string>();
            router.AddStream("A", a);
            router.AddStream("B", b);
            router.SetInput("A");
            router.SetOutput("B");
            var received = new List<string>();
            router.MessageReceived += (s, m) => received.Add(m);

            a.Raise("from A");
            b.Raise("from B");
            router.Send("out");
            // After A is removed as the input, its later messages are dropped as well.
            router.RemoveInput("A");
            a.Raise("after removal");

            Assert.Equal(new[] { "from A" }, received);
            Assert.Empty(a.Sent);
            Assert.Equal(new[] { "out" }, b.Sent);
        }

        // The Wi-Fi microscope talks text commands over TCP; replies are matched to their request.
        [Fact]
        public void TcpStreamSendsAndMatchesTheReply()
        {
            // Port 0 lets the operating system pick a free port, which is read back on the next
            // line.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var server = Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream);
                    // The client sends "MOD\n", so this reads "MOD" and the matching reply becomes
                    // "REPLY MOD".
                    var request = reader.ReadLine();
                    // The writes carry no line ending. The 100 ms pause keeps them in separate
                    // writes, and the half-second hold afterwards keeps the connection open while
                    // the client reads.
                    foreach (var line in new[] { "noise", "REPLY " + request })
                    {
                        var bytes = System.Text.Encoding.ASCII.GetBytes(line);
                        stream.Write(bytes, 0, bytes.Length);
                        Thread.Sleep(100);
                    }
                    Thread.Sleep(500);
                }
            });

            var tcp = new TCPClientStream("127.0.0.1", port);
            tcp.Start();
            var text = new StringStream(tcp);
            var sync = new MessageSynchronizer<string>(text);
            // "noise" fails the predicate, so only the reply is returned, within the 5000 timeout.
            var response = sync.SendAndReceive("MOD\n", m => m.StartsWith("REPLY"), timeout: 5000);
            // No message ever equals "never", so this Receive ends with TimedOut after 200.
            var none = sync.Receive(m => m == "never", 200);

            Assert.False(response.TimedOut);
            Assert.Equal("REPLY MOD", response.Message);
            Assert.True(none.TimedOut);
            tcp.Dispose();
            listener.Stop();
            server.Wait(5000);
        }

        // A power meter plugged into USB is found, its reports arrive as bytes, and unplugging removes it.
        [Fact]
        public void UsbHidDeviceArrivesCarriesBytesAndIsRemoved()
        {
            new Android.App.Application();
            var hid = new HardwareID(0x1234, 0x0001);
            // These blocking collections let the test wait, with a 5000 timeout, for events raised
            // on other threads.
            var arrived = new BlockingCollection<UsbStream>();
            var removed = new BlockingCollection<UsbStream>();
            var discovery = new UsbHIDStreamDiscovery(new[] { hid }, d => new UsbHIDStream(d, UsbDeviceDiscovery.UsbManager, 8));
            discovery.ItemArrived += (s, e) => arrived.Add(e);
            discovery.ItemRemoved += (s, e) => removed.Add(e);
            UsbDeviceDiscovery.Start();

            var inEndpoint = new UsbEndpoint(UsbAddressing.In, 8);
            var outEndpoint = new UsbEndpoint(UsbAddressing.Out, 8);
            var device = new UsbDevice("/dev/bus/usb/001/009", hid.VID, hid.PID, new UsbInterface(inEndpoint, outEndpoint));
            // Adding the device to the manager's list is the step that discovery reports as an
            // arrival.
            UsbDeviceDiscovery.UsbManager.DeviceList.Add(device.DeviceName, device);
            UsbStream stream;
            Assert.True(arrived.TryTake(out stream, 5000));

            var bytes = new BlockingCollection<byte[]>();
            stream.MessageReceived += (s, m) => bytes.Add(m);
            Assert.True(stream.Open());
            // A packet queued on the IN endpoint should come back out as MessageReceived bytes,
            // and Send should land in the OUT endpoint's Packets.
            inEndpoint.Packets.Add(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
            stream.Send(new byte[] { 9, 9 });
            byte[] report, sent;
            Assert.True(bytes.TryTake(out report, 5000));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, report);
            Assert.True(outEndpoint.Packets.TryTake(out sent, 5000));
            // Only the first byte of the sent packet is checked.
            Assert.Equal(9, sent[0]);

            // Removing the device from the list should raise ItemRemoved with the very same stream
            // instance that arrived earlier.
            UsbDeviceDiscovery.UsbManager.DeviceList.Remove(device.DeviceName);
            UsbStream gone;
            Assert.True(removed.TryTake(out gone, 5000));
            Assert.Same(stream, gone);
        }
    }
}
