/*
 * Opens an Android USB device through its first interface and moves raw byte blocks over two of
 * its endpoints for the polling stream base. Reads pull up to the configured buffer size with a
 * 150 ms timeout. Writes are split into chunks no larger than the write endpoint's maximum packet
 * size. Separate locks guard the read and write buffers.
 */
using System;
using System.Linq;
using System.IO;
using EVTARA.FIT.Logging;
using Android.Hardware.Usb;

namespace EVTARA.FIT.Communication.Android
{
	public class UsbHIDStream : UsbStream
	{
		protected byte[] _readBuffer;
		protected byte[] _writeBuffer;
		protected readonly object _readBufferLock = new object();
		protected readonly object _writeBufferLock = new object();

		public UsbHIDStream(UsbDevice usbDevice, UsbManager usbManager, int bufferSize)
			: base(usbDevice, usbManager, bufferSize)
		{ }
		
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

			var iface = _device.GetInterface(0);
			if (!_connection.ClaimInterface(iface, true))
			{
				Logger.Warn("Could not claim control interface.");
				return false;
			}

			// Endpoint 0 is read and endpoint 1 written, the reverse of the endpoint order used by
			// the CDC stream.
			_readEndpoint = iface.GetEndpoint(0);
			_writeEndpoint = iface.GetEndpoint(1);
			_readBuffer = new byte[_bufferSize];
			_writeBuffer = new byte[_bufferSize];

			return true;
		}
		protected override byte[] Read()
		{
			int recvLen;

			lock (_readBufferLock)
			{
				// The short timeout keeps each poll brief. A negative result becomes -1 and yields
				// an empty array.
				recvLen = _connection.BulkTransfer(_readEndpoint, _readBuffer, _bufferSize, 150);
				if (recvLen < 0)
				{
					recvLen = -1;
				}
			}

			if (recvLen > 0)
			{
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
			// Chunks are capped at the endpoint's packet size. With 64-byte packets, a 150-byte
			// message goes out as 64 bytes from src, then 64 and 22 bytes copied into
			// _writeBuffer.
			var maxPacketSize = _writeEndpoint.MaxPacketSize;
			while (writeCount < src.Length)
			{
				int recvLen;
				int max;
				lock (_writeBufferLock)
				{
					max = Math.Min(src.Length - writeCount, maxPacketSize);
					byte[] buf;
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
				
				// Advances by the bytes actually accepted, so a partial transfer resumes at the
				// right offset.
				writeCount += recvLen;
			}

			return writeCount;
		}
	}
}
