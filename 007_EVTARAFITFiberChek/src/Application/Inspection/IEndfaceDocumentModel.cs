/*
 * Describes an endface measurement document for display and acts as a focus metrics source. It
 * reports which magnification images exist and which image is selected, and has nullable
 * magnification, overlay and scratch-view settings, each with its own toggle command.
 */
using System.ComponentModel;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Measurement;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	public interface IEndfaceDocumentModel
		: INotifyPropertyChanged,
          IFocusMetricsSource
	{
		bool HasLowMagImage { get; }

		bool HasHighMagImage { get; }

		bool HasScratchViewImage { get; }

		FCProImageBase SelectedImage { get; }
		
		/// <summary>
		/// Nullable, so null can stand apart from any chosen magnification.
		/// </summary>
		MagnificationType? Magnification { get; set; }

		bool? ShowOverlays { get; set; }

		bool? ShowScratchView { get; set; }

		ICATCommand ToggleMagnification { get; }
		ICATCommand ToggleShowOverlays { get; }
		ICATCommand ToggleShowScratchView { get; }

        IEndfaceMeasurement Source { get; }

        IFiberImage CurrentFiberImage { get; }
    }
}
