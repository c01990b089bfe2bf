using System;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Turns each block of bytes read from a device input stream into a <see cref="DeviceMessage"/>.
	/// </summary>
	public class InputStreamAdapter : IInputStreamAdapter
	{
		private IDeviceInputStream _inStream;

		public event EventHandler<DeviceMessageEventArgs> DeviceMessageReceived;

		/// <summary>
		/// Reads from the stream from now on (and no more from the one before); null stops reading.
		/// </summary>
		public void Adapt(IDeviceInputStream inStream)
		{
			if (_inStream != null)
			{
				_inStream.DataRead -= inStream_DataRead;
			}

			_inStream = inStream;

			if (_inStream != null)
			{
				_inStream.DataRead += inStream_DataRead;
			}
		}

		private void inStream_DataRead(object sender, DataEventArgs e)
		{
			var handler = DeviceMessageReceived;
			if (handler != null)
			{
				handler(this, new DeviceMessageEventArgs(new DeviceMessage(null, e.Data)));
			}
		}
	}
}
