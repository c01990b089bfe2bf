/*
 * Declares a stream of InterfaceMessage values that also exposes a dictionary of auxiliary
 * information.
 */
using System.Collections.Generic;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.Communication.ObjectProxies
{
	public interface IObjectInterface : IMessageStream<InterfaceMessage>
	{
		IDictionary<string, object> AuxInfo { get; }
	}
}
