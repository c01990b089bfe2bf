/*
 * Drives the device interface against an in-memory byte stream in place of a USB microscope.
 * FakeByteStream records each command line the app sends and can answer it at once through Reply,
 * while Frame and VideoFrame build replies in the device's framed layout. One test feeds bytes
 * straight to SCFByteStreamParser. The others go through Connect, which builds an
 * SCFDeviceInterfaceBase over the fake stream, and then check command matching, heartbeat loss, a
 * bound on profile resends and video decoding. Each of those tests disposes the interface it
 * connected.
 */
using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices;
using EVTARA.FIT.SmartClassFiber;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace FiberChek.Tests
{
    public class SmartClassFiberTests
    {
        // A microscope's byte stream: what the app sends is kept; Reply (if set) answers each command line with framed bytes.
        class FakeByteStream : IMessageStream<byte[]>
        {
            /// <summary>
            /// A BlockingCollection lets commands sent from other threads, such as heartbeat pings,
            /// be recorded while a test reads the list.
            /// </summary>
            public readonly BlockingCollection<string> Sent = new BlockingCollection<string>();
            public Func<string, byte[]> Reply;
            public FakeByteStream(string name) { ConnectionString = name; }
            public void Raise(byte[] bytes) { MessageReceived?.Invoke(this, bytes); }
            public void Send(byte[] msg)
            {
                // Carriage returns are trimmed so that the asserts and Reply compare plain command
                // text such as "VER".
                var line = Encoding.UTF8.GetString(msg).Trim('\r');
                Sent.Add(line);
                var reply = Reply?.Invoke(line);
                // The reply is raised synchronously inside Send, so it reaches the parser before
                // Send returns.
                if (reply != null) Raise(reply);
            }
            public event EventHandler45<byte[]> MessageReceived;
            public event EventHandler Disposed;
            public string ConnectionString { get; private set; }
            public bool Open() { return true; }
            public bool IsOpen { get { return !IsDisposed; } }
            public bool IsDisposed { get; private set; }
            public ConnectionType ConnectionType { get { return ConnectionType.USB; } }
            public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
            public void Dispose() { IsDisposed = true; Disposed?.Invoke(this, EventArgs.Empty); }
        }

        // "\\--" sequence type length data "--//" sequence type, as the device frames its replies.
        static byte[] Frame(char type, byte[] data, int seq = 0)
        {
            var id = Encoding.ASCII.GetBytes(seq.ToString("000"));
            // With the 4-byte length from BitConverter, each frame adds 20 bytes around its data:
            // 4 opening bytes, 3 sequence digits, 1 type byte and 4 length bytes, then 4 closing
            // bytes, the 3 digits and the type byte again.
            return Encoding.ASCII.GetBytes("\\\\--").Concat(id).Concat(new[] { (byte)type }).Concat(BitConverter.GetBytes(data.Length))
                .Concat(data).Concat(Encoding.ASCII.GetBytes("--//")).Concat(id).Concat(new[] { (byte)type }).ToArray();
        }

        static byte[] Frame(char type, string text, int seq = 0) { return Frame(type, Encoding.UTF8.GetBytes(text), seq); }

        // A 4 x 2 grey live frame with focus 57 (high water mark 80), 1000 nm per pixel, centre (2, 1).
        static byte[] VideoFrame(int seq)
        {
            // Bytes in order are the sequence, a 1, width 4 and height 2 as 16-bit little-endian,
            // focus 57, high water mark 80, 0xE8 0x03 giving 1000, then centre x 2 and centre y 1.
            // With the 8 pixel bytes 10 to 17, the payload is 22 bytes.
            var header = new byte[] { (byte)seq, 1, 4, 0, 2, 0, 57, 80, 0xE8, 0x03, 2, 0, 1, 0 };
            return Frame('V', header.Concat(Enumerable.Range(10, 8).Select(i => (byte)i)).ToArray(), seq);
        }

        static SCFDeviceInterfaceBase Connect(FakeByteStream bytes)
        {
            // The static flag is cleared before the interface is built, and it stays cleared for
            // every later test in the process.
            SCFBinaryMsgStream.IsDiagWindowEnabled = false;
            var devInt = new SCFDeviceInterfaceBase(bytes);
            devInt.Connect();
            return devInt;
        }

        [Fact]
        public void FramedRepliesSplitAcrossReadsBecomeMessages()
        {
            var bytes = new FakeByteStream("parser");
            var parser = new SCFByteStreamParser(bytes);
            var received = new List<Tuple<char, byte[]>>();
            parser.MessageReceived += (s, m) => received.Add(Tuple.Create((char)(byte)m.Header, m.Payload.ToArray()));

            // The pieces are 39 bytes, 5 noise bytes, 31 and 42, which makes 117 bytes in all. The
            // reads below cut at 7 (inside the first header), 37 (inside the first trailer) and 78
            // (inside the video header), so the parser must carry partial frames across reads and
            // skip the noise.
            var all = Frame('N', "VER = 1.6.1128.2147", 1).Concat(Encoding.ASCII.GetBytes("noise"))
                .Concat(Frame('T', "RTC SEC = 5", 2)).Concat(VideoFrame(3)).ToArray();
            foreach (var chunk in new[] { all.Take(7), all.Skip(7).Take(30), all.Skip(37).Take(41), all.Skip(78) })
                bytes.Raise(chunk.ToArray());
            // Twenty bytes end just after the closing marker, so the trailing sequence digits and
            // type byte never arrive and "--xx" follows instead. No message may come of it.
            bytes.Raise(Frame('V', new byte[4], 4).Take(20).Concat(Encoding.ASCII.GetBytes("--xx")).ToArray()); // cut short: dropped

            Assert.Equal(new[] { 'N', 'T', 'V' }, received.Select(m => m.Item1));
            Assert.Equal("VER = 1.6.1128.2147", Encoding.UTF8.GetString(received[0].Item2));
            Assert.Equal("RTC SEC = 5", Encoding.UTF8.GetString(received[1].Item2));
            // 22 is the video payload: 14 header bytes plus 8 pixels.
            Assert.Equal(22, received[2].Item2.Length);
        }

        [Fact]
        public void CommandIsSentAndItsReplyMatched()
        {
            var bytes = new FakeByteStream("command");
            // The VER reply first sends an unrelated MAG line and then the version with sequence 1
            // and a trailing '!', so the version must be picked out past both. "??FOO??" is
            // expected to count as a command error, and BAR gets no reply.
            bytes.Reply = line => line == "VER" ? Frame('N', "MAG = LOW").Concat(Frame('N', "VER = 1.6.1128.2147!", 1)).ToArray()
                : line == "FOO" ? Frame('N', "??FOO??") : null;
            var devInt = Connect(bytes);
            var version = new ReadOnlyDeviceProperty<Version>("FirmwareVersion", "FirmwareVersion", devInt);
            // Version messages reach the property only through this handler.
            devInt.InterfaceMessageReceived += (s, e) => { if ((string)e.Message.MessageType == "FirmwareVersion") version.OnInputMessage(e.Message); };

            Version value;
            Assert.True(version.GetValue(2000, out value));
            Assert.Equal(new Version(1, 6, 1128, 2147), value);
            Assert.Contains("VER", bytes.Sent);

            var reply = devInt.StringMsgSynchronizer.SendAndReceive("FOO", 2000);
            Assert.True(reply.CmdError);
            Assert.False(reply.TimedOut);
            // With no reply at all, the 200 ms wait is expected to end in a timeout and not in a
            // command error.
            Assert.True(devInt.StringMsgSynchronizer.SendAndReceive("BAR", 200).TimedOut);
            devInt.Dispose();
        }

        [Fact]
        public void LostHeartbeatClosesTheStream()
        {
            var bytes = new FakeByteStream("heartbeat");
            var devInt = Connect(bytes);
            var lost = new ManualResetEvent(false);
            var disconnected = new ManualResetEvent(false);
            devInt.LostHeartbeat += (s, e) => lost.Set();
            devInt.Disconnected += (s, e) => disconnected.Set();
            var stream = (SCFBinaryMsgStream)devInt.MsgStream;
            // The interval is set before heartbeats are enabled. Since Reply is unset, no "ECH HB"
            // ping is answered, so loss should be reported within the 3 s waits.
            stream.HeartbeatIntervalMS = 100;
            stream.IsHeartbeatEnabled = true;

            Assert.True(lost.WaitOne(3000));
            Assert.True(disconnected.WaitOne(3000));
            Assert.Contains("ECH HB", bytes.Sent);
            Assert.False(devInt.IsConnected);
            // Once the interface is disconnected, sending is expected to return false.
            Assert.False(devInt.SendInterfaceMessage(new InterfaceMessage("FirmwareVersion")));
            devInt.Dispose();
        }

        [Fact]
        public void UnacknowledgedProfileIsNotResentForever()
        {
            var bytes = new FakeByteStream("profile"); // no command is ever acknowledged
            var devInt = Connect(bytes);
            // The send runs on a task so that a send that never gives up cannot hang the test; it
            // is given 10 s.
            var sending = Task.Run(() => devInt.SendInterfaceMessage(new InterfaceMessage("ProfileSet", new SCFInspectionProfile { FiberType = "SM" })));

            bool returned = sending.Wait(10000);
            // Dispose comes before the assert so that the interface is shut down even if the send
            // is still running.
            devInt.Dispose();
            Assert.True(returned);
        }

        [Fact]
        public void LiveFrameBecomesAVideoImage()
        {
            var bytes = new FakeByteStream("video");
            var devInt = Connect(bytes);
            var frames = new BlockingCollection<VideoImage>();
            devInt.InterfaceMessageReceived += (s, e) => { if ((string)e.Message.MessageType == "VideoFrame") frames.Add((VideoImage)e.Message.Data); };

            bytes.Raise(VideoFrame(1));
            VideoImage frame;
            Assert.True(frames.TryTake(out frame, 2000));
            // The values are cast to int so that all of them fit one array, and each one matches a
            // field of the VideoFrame header.
            Assert.Equal(new[] { 4, 2, 57, 80, 1000, 2, 1 }, new[] { frame.Width, frame.Height, (int)frame.FocusQuality, (int)frame.FocusHighWaterMark, (int)frame.NMPerPixel, (int)frame.FiberCenterX, (int)frame.FiberCenterY });
            Assert.Equal(Enumerable.Range(10, 8).Select(i => (byte)i), frame.Image);

            // With processing off, a second frame must raise no VideoFrame message within 300 ms.
            devInt.ProcessVideoFrames = false;
            bytes.Raise(VideoFrame(2));
            Assert.False(frames.TryTake(out frame, 300));
            devInt.Dispose();
        }
    }
}
