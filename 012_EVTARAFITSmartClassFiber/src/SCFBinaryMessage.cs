using System;
using EVTARA.FIT.Communication;

namespace EVTARA.FIT.SmartClassFiber
{
	/// <summary>
	/// An SCF message that consists of an object header type and
	/// an array of bytes for the payload
	/// </summary>
	public class SCFBinaryMessage : Message<Object, Byte[]>
	{
		public SCFBinaryMessage(object header, byte[] payload)
			: base(header, payload)
		{
		}
	}
}
