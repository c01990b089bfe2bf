/*
 * Describes a document built on a combined inspection result, with image availability flags and
 * the selected image. Overlay and scratch-view switches are plain bools. Each display setting has
 * both a set command that takes a value and a toggle command.
 */
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	public interface IInspectionDocumentModel
	{
		bool HasLowMagImage { get; }
		bool HasHighMagImage { get; }
		bool HasScratchViewImage { get; }

		FCProImageBase SelectedImage { get; }

		MagnificationType? SelectedMagnification { get; set; }

        bool ShowOverlays { get; set; }

        bool ShowScratchView { get; set; }

        CombinedInspectionResult SourceInspectionResult { get; }

		ICATCommand<MagnificationType> SetMagnification { get; }
		ICATCommand<bool> SetShowOverlays { get; }
		ICATCommand<bool> SetShowScratchView { get; }

        ICATCommand ToggleMagnification { get; }
        ICATCommand ToggleShowOverlays { get; }
        ICATCommand ToggleShowScratchView { get; }
	}
}
