// Stand-in for a device's network link: carries a simulated device's bytes over TCP on 127.0.0.1.
namespace EVTARA.FIT.Stubs.Devices
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    /// <summary>
    /// Listens on 127.0.0.1 and carries the bytes of one host connection at a time to and from a simulated device; each
    /// block the device sends goes out at once, as a packet of its own.
    /// </summary>
    public class TcpDeviceListener : IDisposable
    {
        private readonly DeviceSimulator _device;
        private readonly TcpListener _listener;
        private readonly int _intervalMS;
        private volatile bool _stopped;

        /// <param name="device">The device the bytes go to.</param>
        /// <param name="port">The port to listen on; 0 takes any free port (see Port).</param>
        /// <param name="intervalMS">The least time between two blocks the device sends: a Wi-Fi adapter forwards a power
        /// meter's HID reports one a packet, as its USB port polls them (0: none).</param>
        public TcpDeviceListener(DeviceSimulator device, int port, int intervalMS = 0)
        {
            _device = device;
            _intervalMS = intervalMS;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "TcpDeviceListener " + Port }.Start();
        }

        public int Port { get; private set; }

        private void AcceptLoop()
        {
            while (!_stopped)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                Serve(client);
            }
        }

        private void Serve(TcpClient client)
        {
            _device.Disconnected();
            using (client)
            {
                client.NoDelay = true;
                NetworkStream stream = client.GetStream();
                bool connected = true;
                var sender = new Thread(() =>
                {
                    while (connected && !_stopped)
                    {
                        byte[] data = _device.Read(100);
                        if (data == null) continue;
                        try
                        {
                            stream.Write(data, 0, data.Length);
                            Thread.Sleep(_intervalMS);
                        }
                        catch (IOException)
                        {
                            connected = false;
                        }
                    }
                }) { IsBackground = true };
                sender.Start();

                byte[] buffer = new byte[65536];
                try
                {
                    int count;
                    while (!_stopped && (count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        byte[] data = new byte[count];
                        Array.Copy(buffer, data, count);
                        _device.Write(data);
                    }
                }
                catch (IOException) { }
                connected = false;
                sender.Join();
            }
            _device.Disconnected();
        }

        public void Dispose()
        {
            _stopped = true;
            _listener.Stop();
        }
    }
}
