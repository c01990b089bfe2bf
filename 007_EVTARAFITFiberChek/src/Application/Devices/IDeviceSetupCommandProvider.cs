using System.Collections.Generic;
using EVTARA.FIT.Applications.Commanding;

namespace EVTARA.FIT.FiberChek.Application.Devices
{
	/// <summary>
	/// Interface for objects that return start-up commands
	/// </summary>
	public interface IDeviceSetupCommandProvider
	{

		IEnumerable<ICATCommand> GetSetupCommands();

	}
}
