/*
 * Opens an Android USB device as a two-interface link and moves raw byte blocks over its bulk
 * endpoints for the polling stream base. OpenImpl claims interfaces 0 and 1. It takes the data
 * interface's endpoint 1 for reads and endpoint 0 for writes, allocates fixed 32768-byte buffers
 * and sends one class control request. Read and Write each guard their own shared buffer with a
 * separate lock, so a read and a write can run at the same time.
 */
using System;
using System.Linq;
using System.IO;
using Android.Hardware.Usb;

namespace EVTARA.FIT.Communication.Android
{
	public class UsbCDCStream : UsbStream
	{
		/// <summary>
		/// Read timeout. When no data arrives in time, BulkTransfer gives a negative result and
		/// Read hands back an empty array, which the base poll loop retries.
		/// </summary>
		const int _READ_WAIT_MILLIS = 1500;
		const int _BUFSIZE = 32768;

		protected byte[] _readBuffer;
		protected byte[] _writeBuffer;
		protected readonly object _readBufferLock = new object();
		protected readonly object _writeBufferLock = new object();

		public UsbCDCStream(UsbDevice usbDevice, UsbManager usbManager)
			: base(usbDevice, usbManager, _BUFSIZE)
		{

		}
		
		protected override bool OpenImpl()
		{
			if (!_usbManager.HasPermission(_device))
			{
				Logger.Warn("Device does not yet have permission.");
				return false;
			}

			_connection = _usbManager.OpenDevice(_device);

			if (_connection == null)
			{
				Logger.Warn("Could not connect to device.");
				return false;
			}
			
			UsbInterface ctlInterface = _device.GetInterface(0);
			if (!_connection.ClaimInterface(ctlInterface, true))
			{
				Logger.Warn("Could not claim control interface.");
				return false;
			}

			UsbInterface dataInterface = _device.GetInterface(1);
			if (!_connection.ClaimInterface(dataInterface, true))
			{
				Logger.Warn("Could not claim data interface.");
				return false;
			}

			_readEndpoint = dataInterface.GetEndpoint(1);
			_writeEndpoint = dataInterface.GetEndpoint(0);
			// The buffers only exist after a successful open. This is enough because the base Open
			// starts polling only after OpenImpl returns true.
			_readBuffer = new byte[_BUFSIZE];
			_writeBuffer = new byte[_BUFSIZE];

			_connection.ControlTransfer((UsbAddressing)0x21, 0x22, 0x01, 0, null, 0, 0);

			return true;
		}
		protected override byte[] Read()
		{
			int recvLen;

			lock(_readBufferLock)
			{
				int len = _BUFSIZE;
				// Asks for up to the whole buffer. Any negative result, error or timeout, is
				// folded to -1 so it falls into the empty-array branch below.
				recvLen = _connection.BulkTransfer(_readEndpoint, _readBuffer, len, _READ_WAIT_MILLIS);
				if (recvLen < 0)
				{
					recvLen = -1;
				}
			}

			if (recvLen > 0)
			{
				// The data is copied out so the shared buffer can take the next read. With pooling
				// on, arrays of 1024 bytes or more may come from ByteArrayPool.
				byte[] ret = _useByteArrayPool ? ByteArrayPool.Next(recvLen) : new byte[recvLen];
				Array.Copy(_readBuffer, 0, ret, 0, recvLen);
				return ret;
			}
			else
			{
				return new byte[0];
			}
		}

		protected override int Write(byte[] src, int timeoutMillis)
		{
			var writeCount = 0;
			
			while (writeCount < src.Length)
			{
				int recvLen;
				int max;
				lock (_writeBufferLock)
				{
					max = Math.Min(src.Length - writeCount, _writeBuffer.Length);
					byte[] buf;
					// The first chunk goes straight from src, since BulkTransfer only reads the
					// first max bytes; later chunks are copied to the front of _writeBuffer.
					// Example: 40000 bytes go out as 32768 from src, then 7232 copied into the
					// buffer.
					if (writeCount == 0)
					{
						buf = src;
					}
					else
					{
						Array.Copy(src, writeCount, _writeBuffer, 0, max);
						buf = _writeBuffer;
					}

					recvLen = _connection.BulkTransfer(_writeEndpoint, buf, max, timeoutMillis);
				}

				if (recvLen < 0)
				{
					throw new IOException("Error " + recvLen + " writing " + max + " bytes" + " at offset " + writeCount + " length=" + src.Length);
				}
				
				// Advances by the count the device actually accepted, so a short transfer
				// continues from where it stopped.
				writeCount += recvLen;
			}

			return writeCount;
		}
	}
}
