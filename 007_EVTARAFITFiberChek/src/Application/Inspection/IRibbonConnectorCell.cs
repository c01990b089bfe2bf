/*
 * Describes one ribbon connector cell by its state, index and name.
 */
using System;

using EVTARA.FIT.FiberChek.Measurement;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	public interface IRibbonConnectorCell
	{
		RibbonConnectorCellState State { get; }
		int Index { get; }
		string Name { get; }
	}
}
