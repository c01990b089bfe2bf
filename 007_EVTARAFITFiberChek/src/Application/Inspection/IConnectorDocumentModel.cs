/*
 * Extends the endface document model with a two-dimensional grid of ribbon connector cells, a
 * current column and row set together, a settable index, and a loading flag.
 */
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Measurement;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	public interface IConnectorDocumentModel
		: IEndfaceDocumentModel
	{
		IConnectorTest ConnectorTest { get; }

		IRibbonConnectorCell[,] Cells { get; }

		int CurrentColumn { get;  }
		int CurrentRow { get; }
		void SetCurrentPosition(int column, int row);

		int CurrentIndex { get; set; }

		bool IsLoading { get; }
	}
}
