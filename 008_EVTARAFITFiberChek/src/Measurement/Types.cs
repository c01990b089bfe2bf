using System;
using System.Collections.ObjectModel;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Connectors;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Profiles;

namespace EVTARA.FIT.FiberChek.Measurement
{  
    #region Measurement

    public enum RibbonConnectorCellState
    {
        Unknown     = 0,
        Pass        = 1,
        Fail        = 2,
        Error       = 3,
        Captured    = 4,
        NotFound    = 5,
        Ignored     = 6,
        InvalidFinding, PartialFinding, Hole, PolarityNormal, // the cell states the connector views draw
    }

	[Flags]
	public enum FiberImageMag
	{
		Unknown = 0, // but could also be either if saved as an FCP file
		Low     = 1,
		High    = 2,
		Dual    = Low|High,
	}

	// Defines the minimum interface a measurement must publish to take advantage of the Report/QA capabilities
	public interface IFiberMeasurement
	{
		string Label { get; set; }
	}

	// Subset that includes measurements that have a definative pass/fail result
	public interface IEndfaceMeasurement : IFiberMeasurement
	{
		System.Nullable<bool> PassFailResult { get; }
	}

	// Subset that includes measurements with a 1:1 fiber to connector relationship
	public interface IFiberImage : IEndfaceMeasurement
	{
		string FiberID				{ get; set; }
		FCProImage UnknownImage		{ get; }
		FCProImage LowMagImage		{ get; }
		FCProImage HighMagImage		{ get; }
		FiberImageMag MagType		{ get; }
	}

	// Type that involves dual mag analysis
	public interface IFiberInspection : IFiberImage
	{
		FCProImage					HighMagScratchImage     { get; }
		Inspection.CombinedInspectionResult Inspection    { get; }
	}


	// Subset for "optical" connectors in a fiber optic network
	public interface IConnectorTest : IEndfaceMeasurement
	{
		string ConnectorID							{ get; set; }
		IConnectorDefinition ConnectorDefinition	{ get; }
		int FiberCount								{ get; }
	
		IFiberImage GetFiber(int index);	// will return null if this connector is a jewel connector
		bool IsFiberLoaded(int index);
		ReadOnlyCollection<RibbonConnectorCellState> FiberStates { get; }

	}
	#endregion
}
