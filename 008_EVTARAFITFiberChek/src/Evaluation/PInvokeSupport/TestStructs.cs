using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Linq.Expressions;

namespace EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport
{
	/// <summary>
	/// Enunerated int defining type of a particle.
	/// </summary>
	public enum ParticleType
	{
		DIRT,
		CHIP
	}

	/// <summary>
	/// Enumerated int defining type of scratch polarity.
	/// Only used in scratch data at this time.
	/// </summary>
	public enum ScratchType
	{
		LIGHT,
		DARK
	}

	/// <summary>
	/// Different types of Features
	/// There are corresponding values to each of these fields
	/// in the Feature union.
	/// </summary>
	public enum FeatureType
	{
		UNDEFINED,
		PARTICLE,
		SCRATCH,
	}

	/// <summary>
	/// ParticleData inspection result set for a single internal finding.
	/// Measurements are presented as 1mm = 1,000,000 = 1e6 value representations.
	/// </summary>
	public struct ParticleData
	{
		/// <summary>
		/// Type of particle found
		/// </summary>
		[MarshalAs(UnmanagedType.I4)]
		public ParticleType Kind;

		/// <summary>
		/// X coordinate of centroid  (micrometres)
		/// </summary>
		public float XCentroidUM;

		/// <summary>
		/// Y coordinate of centroid  (micrometres)
		/// </summary>
		public float YCentroidUM;

		/// <summary>
		/// Nearest point on hole from perimeter (micrometres)
		/// </summary>
		public float MinRadiusHoleUM;

		/// <summary>
		/// Farthest point on hole from perimeter (micrometres)
		/// </summary>
		public float MaxRadiusHoleUM;

		/// <summary>
		/// Diameter of circle estimating the particle  (micrometres)
		/// </summary>
		public float DiameterUM;

		/// <summary>
		/// Area calculate by enclosing finding with convex hull   (micrometres)
		/// </summary>
		public float AreaUM2;

		/// <summary>
		/// Contrast of particle in percentage
		/// (0-100) = (dark-light)
		/// </summary>
		public float Contrast;
	};


	/// <summary>
	/// ScratchData inspection result set for a single internal finding.
	/// Measurements are presented as 1mm = 1,000,000 representations.
	/// </summary>
	public struct ScratchData
	{
		/// <summary>
		/// Contrast of scratch: Dark or Light
		/// </summary>
		[MarshalAs(UnmanagedType.I4)]
		public ScratchType Polarity;

		/// <summary>
		/// X coordinate of first end point (micrometres)
		/// </summary>
		public float X1UM;

		/// <summary>
		/// Y coordinate of first end point (micrometres)
		/// </summary>
		public float Y1UM;

		/// <summary>
		/// X coordinate of second end point (micrometres)
		/// </summary>
		public float X2UM;

		/// <summary>
		/// Y coordinate of second end point (micrometres)
		/// </summary>
		public float Y2UM;

		/// <summary>
		/// Accurately calculated length of scratch (micrometres)
		/// </summary>
		public float LengthUM;

		/// <summary>
		/// Accurately calculated width of scratch  (micrometres)
		/// </summary>
		public float WidthUM;

		/// <summary>
		/// Quality factor to help identify real scratches
		/// </summary>
		public float Quality;

		/// <summary>
		/// Indicates if any part of the scratch lies within the core
		/// boundary.
		/// (0=false, 1=true)
		/// </summary>
		public byte IntersectsCore;

		/// <summary>
		/// How many zones the scratch intersects (0-3)
		/// </summary>
		public byte Zones;
	};

	/// <summary>
	/// A structure to pass along a list of features 
	/// found during a search of a masked image file.
	/// This memory is allocated in the DLL so it is up
	/// to the caller to call InspectionCleanUpOutput() to
	/// free these results.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public struct FeatureList
	{
		public int numFeatures;
		public Feature[] Features;

	};

	public struct ZoneList
	{
		public int numZones;
		public Zone[] Zones;
	};

	public struct ZoneResults
	{
		private int NumZones;
		private ZoneResult[] Results;
	};

	public struct ZoneResult
	{
		public int IsFail;
		public float SumDirtDiam;
		public float SumDirtArea;
		public int NumDirt;
		public int NumOverMaxDirt;
		public int NumIgnoredDirt;
		public float SumChipExtent;
		public float SumChipDiam;
		public float SumChipArea;
		public int NumChip;
		public int NumOverMaxChip;
		public int NumIgnoredChip;
		public float SumDefectArea;
		public int NumDefect;
		public int NumOverMaxDefect;
		public int NumIgnoredDefect;
		public int NumScratch;
		public int NumOverMaxScratch;
		public int NumIgnoredScratch;
		};
}
