// Stand-in for a device on this machine: the bytes a device takes in and the bytes it sends back, nothing more.
namespace EVTARA.FIT.Stubs.Devices
{
    using System;
    using System.Collections.Concurrent;

    /// <summary>
    /// A simulated device: the host writes bytes in with Write and takes the device's bytes out with Read.
    /// </summary>
    public abstract class DeviceSimulator : IDisposable
    {
        private readonly BlockingCollection<byte[]> _output = new BlockingCollection<byte[]>();
        private byte[] _pending;
        private int _pendingOffset;

        /// <summary>
        /// Lock held while the device handles its input or sends on its own (video, timers).
        /// </summary>
        protected readonly object SyncRoot = new object();

        /// <summary>
        /// Hands bytes from the host to the device.
        /// </summary>
        public void Write(byte[] data)
        {
            lock (SyncRoot)
            {
                OnInput(data);
            }
        }

        /// <summary>
        /// Takes the next block of bytes the device sent, or null when none came within the timeout.
        /// </summary>
        public byte[] Read(int timeoutMS)
        {
            byte[] data;
            return _output.TryTake(out data, timeoutMS) ? data : null;
        }

        /// <summary>
        /// Reads the device's bytes into a buffer, as a USB bulk transfer does: a block longer than count is handed
        /// out over several reads. Returns the number of bytes read, 0 when none came within the timeout.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count, int timeoutMS)
        {
            lock (_output)
            {
                if (_pending == null)
                {
                    _pending = Read(timeoutMS);
                    _pendingOffset = 0;
                    if (_pending == null) return 0;
                }
                int length = Math.Min(count, _pending.Length - _pendingOffset);
                Array.Copy(_pending, _pendingOffset, buffer, offset, length);
                _pendingOffset += length;
                if (_pendingOffset == _pending.Length) _pending = null;
                return length;
            }
        }

        /// <summary>
        /// Called when the host goes away: what the device sent and nobody read is dropped.
        /// </summary>
        public virtual void Disconnected()
        {
            lock (_output)
            {
                byte[] data;
                while (_output.TryTake(out data)) { }
                _pending = null;
            }
        }

        /// <summary>
        /// Raised when the device restarts: it drops off its connection and comes back, as after a power cycle.
        /// </summary>
        public event EventHandler Restarting;

        public virtual void Dispose()
        {
            Disconnected();
        }

        protected void Restart()
        {
            var handler = Restarting;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected void Output(byte[] data)
        {
            _output.Add(data);
        }

        protected abstract void OnInput(byte[] data);
    }
}
