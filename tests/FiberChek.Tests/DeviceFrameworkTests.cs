using System;
using System.Collections.Generic;
using EVTARA.FIT.Devices;
using Xunit;

namespace FiberChek.Tests
{
    public class DeviceFrameworkTests
    {
        // A property asks the device with a query (no data), sets by sending the value and waiting for its echo,
        // and reports a read the device does not answer as failed.
        [Fact]
        public void PropertyReadsByQueryWritesByEchoAndTimesOut()
        {
            var device = new FakeDevice();
            var host = new TestHost(device);
            var threshold = new DeviceProperty<double>("Threshold", "Threshold", device);
            host.Register(threshold);
            // The fake echoes whatever data a message carries. A query carries none and is
            // answered with -20.5, and a set is answered with its own value.
            device.Reply = msg => new InterfaceMessage(msg.MessageType, msg.Data ?? -20.5);

            double value;
            Assert.True(threshold.GetValue(1000, out value));
            Assert.Equal(-20.5, value);
            // The read sent no data.
            Assert.Null(device.Sent[0].Data);

            Assert.True(threshold.SetValue(1000, -10.0));
            Assert.Equal(-10.0, device.Sent[1].Data);
            Assert.Equal(-10.0, threshold.Value);

            // From here on the device never answers.
            device.Reply = msg => null;
            // With no answer, the read fails after 50 ms. The out value still holds the last known
            // value, -10.0 from the set.
            Assert.False(threshold.GetValue(50, out value));
            Assert.Equal(-10.0, value);
        }

        // The host hands each arriving message to the member of its type: a function is released only by the reply
        // of its own type, and a property's change is raised by the host under the property's name.
        [Fact]
        public void HostRoutesByMessageTypeAndRaisesChangesByName()
        {
            var device = new FakeDevice();
            var host = new TestHost(device);
            var unlock = new DeviceFunction<bool, byte[]>("Unlock", device);
            var wavelength = new DeviceProperty<int>("Wavelength", "Wavelength", device);
            host.Register(unlock);
            host.Register(wavelength);
            var changes = new List<string>();
            host.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

            bool unlocked;
            // Every answer is a Wavelength message, so Unlock never sees its own reply and times
            // out after 100 ms. The property still takes the message.
            device.Reply = msg => new InterfaceMessage("Wavelength", 1310);
            Assert.False(unlock.ExecuteAndWait(100, out unlocked, new byte[] { 1 }));
            Assert.Equal(1310, wavelength.Value);
            Assert.Equal(new[] { "Wavelength" }, changes);

            device.Reply = msg => new InterfaceMessage("Unlock", true);
            Assert.True(unlock.ExecuteAndWait(1000, out unlocked, new byte[] { 1 }));
            Assert.True(unlocked);
            // The Unlock reply releases the function but raises no property change.
            Assert.Equal(new[] { "Wavelength" }, changes);
        }

        // While one read waits for the device, further reads of the property are turned away and send nothing.
        [Fact]
        public void ReadsWhileOneIsWaitingAreRejected()
        {
            var device = new FakeDevice();
            var host = new TestHost(device);
            var threshold = new DeviceProperty<double>("Threshold", "Threshold", device);
            host.Register(threshold);

            double value;
            // The fake gives no answer by default, so this read waits its full 1000 ms.
            var first = new System.Threading.Thread(() => threshold.GetValue(1000, out value));
            first.Start();
            // Spin until the first read has sent its query, so the reads below happen while it
            // waits.
            while (device.Sent.Count == 0)
                System.Threading.Thread.Sleep(1);

            Assert.False(threshold.GetValue(50, out value));
            Assert.False(threshold.GetValue(50, out value));
            // Only the first read's query went out.
            Assert.Single(device.Sent);
            first.Join();
        }

        /// <summary>
        /// Exposes the base class's RegisterMember to the tests.
        /// </summary>
        private class TestHost : DeviceHostBase
        {
            public TestHost(IDeviceInterface deviceInterface)
                : base(deviceInterface)
            {
            }

            public void Register(IInputMessageHandler member)
            {
                RegisterMember(member);
            }
        }

        // Records what is sent to the device and answers at once with Reply's message (null: no answer).
        private class FakeDevice : IDeviceInterface
        {
            public Func<InterfaceMessage, InterfaceMessage> Reply = msg => null;
            public List<InterfaceMessage> Sent = new List<InterfaceMessage>();

            public event EventHandler<InterfaceMessageEventArgs> InterfaceMessageReceived;
            public event EventHandler Disconnected;

            public bool SendInterfaceMessage(InterfaceMessage msg)
            {
                Sent.Add(msg);
                var reply = Reply(msg);
                if (reply != null)
                    InterfaceMessageReceived(this, new InterfaceMessageEventArgs(reply));
                return true;
            }

            public void Connect() { }
            public void Disconnect() { }
            public void Dispose() { }
            public bool IsConnected => true;
            public bool IsDisposed => false;
            public object ConnectionPathID => "fake";
            public string ModelInfo => "fake";
            public object Discoverer => null;
        }
    }
}
