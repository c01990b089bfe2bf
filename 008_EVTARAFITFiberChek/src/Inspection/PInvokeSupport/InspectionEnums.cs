using System;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Inspection.PInvokeSupport
{
	/// <summary>
	/// Defines return codes from the inspectiondll
	/// </summary>
	public enum ErrorCode
	{
		IMAGE_SUCCESS = 0,
		IMAGE_FAIL = -1,
		FIBER_NOT_FOUND = -2,
		PASS_FAIL_DISABLED = -3,
		USB_VIDEO_DISABLED = -4,
		CENTRATION_EXCEEDED = -5,
		FOCUS_TOO_LOW = -6,
		AUTOFOCUS_FAILED = -7
	};

	/// <summary>
	/// Struct used to pass information to the INSPECT DLL
	/// to control an inspection run.
	/// </summary>
	[Serializable]
	public struct ANALYSIS_CONTROL
	{
		public float DirtSensitivity;								// It is now a percent value 0 to 100, anything 0 or negative means not set 		
		public float ChipSensitivity;									// It is now a percent value 0 to 100, anything 0 or negative means not set
		public float FerruleSensitivity;							// It is now a percent value 0 to 100, anything 0 or negative means not set 
		public float ScratchSensitivity;							// It is now a percent value 0 to 100, anything 0 or negative means not set
		public float CoreDiamUM;
		public float CladdingDiamUM;
		public float MaxZoneDiamUM;
		public float MinCentrationUM;

		/// <summary>
		/// 0 = false, Else - true.
		/// Used to indicate the inspection should 
		/// send back a mask with ONLY feature pixels set.
		/// </summary>
		public int ShowOutlinePixels;

		/// <summary>
		/// 0 = false, Else = true.
		/// Used to indicate that the anaylsis should
		/// check for scratches.
		/// </summary>
		public int FindScratches;

		public int FindDarkScratches;

		public int MaxScratches;

		/// <summary>
		/// Indicates the fiber kind (see <see cref="FiberKind"/>).
		/// </summary>
		public int FiberKind;


		/// <summary>
		/// 0 = false, Else = true.
		/// Used to indicate if this is a low
		/// mag test to pass.
		/// </summary>
		public int IsLowMagPass;

		/// <summary>
		/// 0 = false, Else = true.
		/// Used to indicate if the pin#1 should use old
		/// way of searching for the center of the connector
		/// </summary>
		public int FindCenter;

		/// <summary>
		/// Absolute X coordinate to use in the detection
		/// </summary>
		public float XCenterPix;

		/// <summary>
		/// Absolute Y coordinate to use in the detection
		/// </summary>
		public float YCenterPix;

		/// <summary>
		/// for P5000
		/// </summary>
		public int MicroscopeType;
	};

	/// <summary>
	/// Struct to hold analysis result values for output to GUI
	/// </summary>
	[Serializable]
	public struct ANALYSIS_RESULTS
	{
		public float XCenterPix;
		public float YCenterPix;
		public float FiberDiameterPix;
		public float CoreSaturation;
		public int NumFeatures;
	};


	/// <summary>
	/// Different inspection types we can perform
	/// </summary>
	[Flags]
	public enum FiberKind
	{
		UNDEFINED,
		SIMPLEX = 1 << 0,
		RIBBON  = 1 << 1,
		JEWEL   = 1 << 2,
		BALLLENS= 1 << 3,
		CUSTOM  = 1 << 4,
		E2000   = 1 << 5,
		FLATLENS= 1 << 6,
		SFP     = 1 << 7
	};

    /// <summary>
    /// Struct to hold Focus camera values
    /// </summary>
    [Serializable]
    public struct FOCUS_VALUE
    {
        public int Focus;
        public int FocusHW;
    };
}
