using System;
using System.Xml.Serialization;

namespace EVTARA.FIT.FiberChek
{
	/// <summary>
	/// Magnification of a document image
	/// </summary>
	public enum DocumentMagType
	{
		Low = 0,
		High = 1,
		HighScratchView = 2,
		Undefined = 3,
	}

	/// <summary>
	/// Error codes reported by inspection, autofocus, printing and calibration
	/// </summary>
	public enum ErrorCode
	{
		None = 0,
		Inspection_FindHole = 1,
		Inspection_LowMag = 2,
		Inspection_HighMag = 3,
		Inspection_LowMagCore = 4,
		Inspection_HighMagCore = 5,
		Inspection_LowMagCentration = 6,
		Inspection_NoHighMagImage = 7,
		Inspection_NoLowMagImage = 8,
		Inspection_NoImages = 9,
		Inspection_ImageFail = 10,
		AutoFocus_NoPower = 11,
		AutoFocus_LowContrast = 12,
		AutoFocus_NoFocus = 13,
		AutoFocus_NoMotorDefined = 14,
		AutoFocus_ConnectionProblems = 15,
		AutoFocus_NoFiber = 16,
		AutoFocus_HardwareError = 17,
		AutoFocus_UnknownError = 18,
		PrintError = 19,
		Calibration_DevDisconnected = 20,
		Inspection_HighMagFocusTooLow = 21,
		Inspection_UnknownError = 22,
		Inspection_AccessDenied = 23,
		Inspection_DevDisconnected = 24,
		Inspection_Fail_Inner_Zone_IFD,
		Inspection_Fail_Core_Zone_Timeout,
		Inspection_Fail_Cladding_Zone_Timeout,
		Inspection_Fail_Other_Zone_Timeout,
		Inspection_Fail_Overall_IFD,
		Inspection_Fail_Contact_Zone_Timeout,
		HighMagFocus_FarTooDim,
		LowMagFocus_FarTooDim,
		Inspection_Fail_Unacceptable_Scratch,
		Inspection_NoPassFailLicense,
		Inspection_ROItoCenter_TooFar,
		Inspection_ROI_Bad,
		Inspection_USB_Stalled,
		Inspection_HighMag_CoreSaturated,
		Inspection_LowMag_CoreSaturated,
		Inspection_Pass = None,
		Success = None,
	}

	/// <summary>
	/// Type of fiber described by a connector definition
	/// </summary>
	[Serializable]
	public enum FiberType
	{
		[XmlEnum("Simplex")]
		Simplex = 0,
		[XmlEnum("Ribbon")]
		Ribbon = 1,
		[XmlEnum("Jewel")]
		Jewel = 2,
		[XmlEnum("Ball Lens")]
		BallLens = 3,
		[XmlEnum("Custom")]
		Custom = 4,
		[XmlEnum("E2000")]
		E2000 = 5,
		[XmlEnum("Flat Lens")]
		FlatLens = 6,
		[XmlEnum("SFP Fiber Stub")]
		SFP = 7,
		Unknown,
	}

	/// <summary>
	/// What the fiber view is currently showing
	/// </summary>
	public enum FiberViewMode
	{
		Camera = 0,
		Inspection = 1,
		ImageFile = 2,
		Calibration = 3,
	}

	/// <summary>
	/// Devices that support a firmware upgrade
	/// </summary>
	public enum FirmwareUpgradeType
	{
		P5000I = 0,
	}

	/// <summary>
	/// Inspection implementation to use
	/// </summary>
	public enum InspectionAlgorithm
	{
		COMInspection = 0,
		PInvokeInspection = 1,
	}

	/// <summary>
	/// State of an inspection run
	/// </summary>
	public enum InspectionState
	{
		None = 0,
		Running = 1,
		Completed = 2,
	}

	/// <summary>
	/// Kind of log entry
	/// </summary>
	public enum LogEntryType
	{
		InspectionLog = 0,
		ArchiveLog = 1,
	}

	/// <summary>
	/// Magnification setting
	/// </summary>
	public enum MagnificationType
	{
		[XmlEnum("Low")]
		Low = 0,
		[XmlEnum("High")]
		High = 1,
		Default,
	}

	/// <summary>
	/// Output format of a report
	/// </summary>
	public enum ReportFormat
	{
		HTML = 0,
		PDF = 1,
		PDFfromHTML = 2,
	}

	/// <summary>
	/// Layout of a report
	/// </summary>
	public enum ReportLayout
	{
		Standard = 0,
		Consolidated = 1,
		BTAlmeTraXml = 2,
		FiberChek = Standard,
		SingleFileForMultipleFibers = Consolidated,
		NFibers = Consolidated,
		OpenReachXML = BTAlmeTraXml,
	}
}
