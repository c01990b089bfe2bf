using System;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	/// <summary>
	/// Implements IInspectionDocumentModel with no inspection behind it. The image flags are false,
	/// the image and result are null, focus values are 0 and the focus region is NONE. The three
	/// settable properties only store what they are given. Every command is a NullCATCommand
	/// created once in the constructor, so callers always get non-null commands and need no null
	/// checks.
	/// </summary>
	internal class NullInspectionDocumentModel : IInspectionDocumentModel
	{
		public NullInspectionDocumentModel()
		{
			SetMagnification = new NullCATCommand<MagnificationType>();
			SetShowOverlays = new NullCATCommand<bool>();
			SetShowScratchView = new NullCATCommand<bool>();
			ToggleMagnification = new NullCATCommand();
			ToggleShowOverlays = new NullCATCommand();
			ToggleShowScratchView = new NullCATCommand();
		}

		public bool HasLowMagImage {
			get { return false; }
		}

		public bool HasHighMagImage {
			get { return false; }
		}

		public bool HasScratchViewImage {
			get { return false; }
		}

		public EVTARA.FIT.FiberChek.Graphix.FCProImageBase SelectedImage {
			get { return null; }
		}

		/// <summary>
		/// Auto-properties: setting them changes nothing else and raises no notification.
		/// </summary>
		public MagnificationType? SelectedMagnification {
			get;
			set;
		}

		public bool ShowOverlays {
			get;
			set;
		}

		public bool ShowScratchView {
			get;
			set;
		}

		public EVTARA.FIT.FiberChek.Inspection.CombinedInspectionResult SourceInspectionResult {
			get { return null; }
		}

		public EVTARA.FIT.Applications.Commanding.ICATCommand<MagnificationType> SetMagnification {
			get;
			private set;
		}

		public EVTARA.FIT.Applications.Commanding.ICATCommand<bool> SetShowOverlays {
			get;
			private set;
		}

		public EVTARA.FIT.Applications.Commanding.ICATCommand<bool> SetShowScratchView {
			get;
			private set;
		}

		public EVTARA.FIT.Applications.Commanding.ICATCommand ToggleMagnification {
			get;
			private set;
		}

		public EVTARA.FIT.Applications.Commanding.ICATCommand ToggleShowOverlays {
			get;
			private set;
		}

		public EVTARA.FIT.Applications.Commanding.ICATCommand ToggleShowScratchView {
			get;
			private set;
		}

		public event EventHandler<FocusMetricsEventArgs> NewFocusMetrics;

		/// <summary>
		/// Both the quality and its maximum are 0, so a ratio of the two would divide zero by zero.
		/// </summary>
		public double CurrentFocusQuality {
			get { return 0; }
		}

		public double CurrentFocusQualityMax {
			get { return 0; }
		}

		public EVTARA.FIT.FiberChek.Microscopes.FocusRegion CurrentFocusRegion {
			get { return EVTARA.FIT.FiberChek.Microscopes.FocusRegion.NONE; }
		}
	}
}
