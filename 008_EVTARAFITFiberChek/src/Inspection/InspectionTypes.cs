using System;

namespace EVTARA.FIT.FiberChek.Inspection
{
	/// <summary>
	/// Kind of defect found during an inspection
	/// </summary>
	public enum DefectType
	{
		Dirt = 0,
		Chip = 1,
	}

	/// <summary>
	/// Magnifications used by an inspection
	/// </summary>
	[Flags]
	public enum InspectionMagType
	{
		Low = 1,
		High = 2,
		Both = 3,
	}

	/// <summary>
	/// Polarity of a scratch
	/// </summary>
	public enum ScratchType
	{
		Light = 0,
		Dark = 1,
	}

	/// <summary>
	/// Outcome of an inspection
	/// </summary>
	public enum TestResult
	{
		Pass = 0,
		Fail = 1,
		FindHole_Error = 6,
		LowMag_Error = 10,
		HighMag_Error = 18,
		LowMagCore_Error = 34,
		HighMagCore_Error = 66,
		LowMagCentration_Error = 130,
		NoCalibration = 258,
		CladdingDiameter = 514,
		UnknownError = 1026,
		Undefined = -1,
	}
}
