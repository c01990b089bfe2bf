using System.Collections.Generic;

namespace EVTARA.FIT.Communication.ObjectProxies
{
	public interface IObjectInterface : IMessageStream<InterfaceMessage>
	{
		IDictionary<string, object> AuxInfo { get; }
	}
}
