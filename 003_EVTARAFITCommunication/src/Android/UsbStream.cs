/*
 * Shared base for the USB streams. It holds the device, manager, connection and endpoints that
 * subclasses fill in during OpenImpl, and turns their Read and Write into the polling receive loop
 * and Send. Reads repeat until data arrives or the stream is disposed. Sends count consecutive
 * failures and dispose the stream after four in a row. Disposal closes the connection after the
 * base has marked the stream closed.
 */
using System;
using System.Linq;
using Android.Hardware.Usb;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Communication.Streams;

namespace EVTARA.FIT.Communication.Android
{
	public abstract class UsbStream : PollingMessageStream<byte[]>
	{
		protected static ILogger Logger = LoggingService.GetLogger(typeof(UsbStream));

		protected UsbDevice _device;
		protected UsbManager _usbManager;
		protected UsbEndpoint _readEndpoint;
		protected UsbEndpoint _writeEndpoint;
		protected UsbDeviceConnection _connection;
		protected bool _useByteArrayPool;
		protected int _bufferSize;
		protected int _consecutiveWriteFailures;

		public UsbStream(UsbDevice usbDevice, UsbManager usbManager, int bufferSize)
		{
			_device = usbDevice;
			_usbManager = usbManager;
			_bufferSize = bufferSize;

			// The device name also serves as the connection string.
			ConnectionString = usbDevice.DeviceName;
			ConnectionType = ConnectionType.USB;
		}

		public bool UseByteArrayPool
		{
			get { return _useByteArrayPool; }
			set { _useByteArrayPool = value; }
		}

		protected override void DisposeImpl()
		{
			// The base runs first, so IsOpen is already false when the connection closes. Close
			// failures are only logged.
			base.DisposeImpl();

			try
			{
				if(_connection != null)
				{
					_connection.Close();
                }
			}
			catch (Exception ex)
			{
				Logger.Warn("Exception closing USB connection.", ex);
			}
		}

		#region Communication

		public override void Send(byte[] msg)
		{
			if (IsOpen)
			{
				try
				{
					// Any exception from Write counts as a failure, including the IOException for
					// a negative transfer result. A successful send resets the count.
					Write(msg, 0);
					_consecutiveWriteFailures = 0;
				}
				catch (Exception ex)
				{
					Logger.Warn(string.Format("Exception sending {0} bytes", msg.Length), ex);
					_consecutiveWriteFailures++;
					// Example: three failures then a success leave the count at 0. Four failures
					// in a row dispose the stream, which also stops polling.
					if (_consecutiveWriteFailures >= 4)
					{
						Logger.Debug("4 consecutive write exceptions. Disposing stream...");
						Dispose();
					}
				}
			}
			else
			{
				Logger.Warn("Attemped to send {0} bytes when stream is closed.", msg.Length);
			}
		}

		#endregion

		protected abstract byte[] Read();

		protected abstract int Write(byte[] src, int timeoutMillis);

		#region PollingMessageReceiver

		protected override byte[] PollNext()
		{
			byte[] buffer = null;

			// only need to loop because the library call will timeout -- not actually needed
			do
			{
				// Read gives an empty array on timeout. Once the stream is disposed the loop
				// exits, and that empty array is returned to the poll loop.
				buffer = Read();
			} while (buffer.Length == 0 && !IsDisposed);
				
			return buffer;
		}

		protected override void OnPollException(Exception e)
		{
			// Logs the exception, then the base handler disposes the stream, so any read exception
			// ends polling.
			Logger.Error("Exception reading from usb device", e);
			base.OnPollException(e);
		}

		#endregion
	}
}
