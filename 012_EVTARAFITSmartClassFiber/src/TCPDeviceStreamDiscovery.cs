/*
 * Keeps one TCP stream open to a fixed port of the device at the set address, and offers it to the
 * discovery base as an item while it lives. Setting the address drops the current stream and
 * starts Connect on a pool thread, which retries failed starts after RestartDelayMS and then
 * publishes the started stream in _stream and as an item. When that stream is disposed,
 * stream_Disposed clears _stream, removes the item and, while an address is set, schedules another
 * Connect after the delay. The address, _stream and _isDisposed change under _lock, so a Connect
 * that finds any of them changed gives up.
 */
using System;
using System.Threading;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Keeps a <see cref="TCPDeviceStream"/> connected to one port of the device at <see cref="IPAddress"/>:
    /// the stream arrives once connected and is removed when the connection drops; while an address is set,
    /// connecting is retried every <see cref="RestartDelayMS"/>.
    /// </summary>
    public class TCPDeviceStreamDiscovery : DiscoveryBase<TCPDeviceStream, string>, IDisposable
    {
        private static readonly ILogger Logger = LoggingService.GetLogger(typeof(TCPDeviceStreamDiscovery));

        private readonly int _port;
        private string _ipAddress;
        private TCPDeviceStream _stream;
        private bool _isDisposed;

        public TCPDeviceStreamDiscovery(int port)
            : base(s => s.ConnectionString)
        {
            _port = port;
            // Defaults: one second between attempts, and a 4096-byte receive buffer handed to each
            // new stream.
            RestartDelayMS = 1000;
            ReceiveBufferSize = 4096;
        }

        public int RestartDelayMS { get; set; }

        public HardwareID HardwareID { get; set; }

        public string StreamFormat { get; set; }

        public int ReceiveBufferSize { get; set; }

        public bool UseDedicatedReadThread { get; set; }

        /// <summary>
        /// Gets or sets the device address; setting it drops the current connection and, unless null, connects anew.
        /// </summary>
        public string IPAddress
        {
            get { return _ipAddress; }
            set
            {
                lock (_lock)
                {
                    // The reconnect is skipped only when the address is unchanged and a stream is
                    // up; with no stream, the same address starts another Connect.
                    if (_ipAddress == value && _stream != null)
                        return;

                    _ipAddress = value;
                }

                DropStream();
                if (value != null)
                {
                    // Connect runs on a pool thread because it sleeps and retries until it
                    // succeeds or is no longer wanted.
                    ThreadPool.QueueUserWorkItem(o => Connect(value, 0));
                }
            }
        }

        private void Connect(string ipAddress, int delayMS)
        {
            Thread.Sleep(delayMS);

            while (true)
            {
                lock (_lock)
                {
                    // Each attempt stops if the object is disposed, the address has changed
                    // meanwhile, or another Connect has already set a stream.
                    if (_isDisposed || _ipAddress != ipAddress || _stream != null)
                        return;
                }

                var stream = new TCPDeviceStream(ipAddress, _port, HardwareID, StreamFormat, UseDedicatedReadThread);
                stream.ReceiveBufferSize = ReceiveBufferSize;
                var dropped = false;
                // Catches a disposal during Start, when stream_Disposed would ignore the stream
                // because it is not yet _stream.
                EventHandler onDropped = (s, e) => { lock (_lock) { dropped = true; } };
                stream.Disposed += onDropped;
                stream.Disposed += stream_Disposed;
                try
                {
                    stream.Start();
                }
                catch (Exception ex)
                {
                    Logger.Debug("Connecting to {0} failed: {1}", stream.ConnectionString, ex.Message);
                    stream.Dispose();
                    Thread.Sleep(RestartDelayMS);
                    continue;
                }

                lock (_lock)
                {
                    stream.Disposed -= onDropped;
                    // A stream dropped during Start is disposed and a new attempt is scheduled
                    // after RestartDelayMS; in the other cases it is only disposed.
                    if (_isDisposed || _ipAddress != ipAddress || _stream != null || dropped)
                    {
                        stream.Dispose();
                        if (dropped)
                            ThreadPool.QueueUserWorkItem(o => Connect(ipAddress, RestartDelayMS));
                        return;
                    }
                    _stream = stream;
                }

                AddItem(stream);
                lock (_lock)
                {
                    // If _stream changed between the lock above and AddItem, because
                    // stream_Disposed or DropStream already ran their RemoveItem, the item is
                    // removed again so no dead stream stays listed.
                    if (_stream == stream)
                        return;
                }
                RemoveItem(stream);
                return;
            }
        }

        private void stream_Disposed(object sender, EventArgs e)
        {
            var stream = (TCPDeviceStream)sender;
            string ipAddress;
            lock (_lock)
            {
                if (_stream != stream)
                    return;

                _stream = null;
                ipAddress = _ipAddress;
            }

            RemoveItem(stream);
            // A null address means the stream should stay down, so no reconnect is scheduled.
            if (ipAddress != null)
            {
                ThreadPool.QueueUserWorkItem(o => Connect(ipAddress, RestartDelayMS));
            }
        }

        private void DropStream()
        {
            TCPDeviceStream stream;
            lock (_lock)
            {
                stream = _stream;
                _stream = null;
            }

            if (stream != null)
            {
                stream.Disposed -= stream_Disposed;
                RemoveItem(stream);
                stream.Dispose();
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                // Under the lock, so a pending Connect gives up at its next check instead of
                // publishing a new stream.
                _isDisposed = true;
            }

            DropStream();
        }
    }
}
