using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.NEW.Settings;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
	/// <summary>
	/// Interface for an object that can provide view model representing the "inspection"
	/// group of the "Setup" tab.
	/// </summary>
	public interface IReportOptionsSetup
	{
        ILeftRightChooser<InfoField> FieldChooser { get; }

        IReporting Settings { get; }

        /// <summary>
        /// Example of what resulting report file names could appear like,
        /// e.g. "report20110405_23.pdf".
        /// </summary>
        string FileNameExample { get; }

        FieldSeparator FieldSeparator { get; set; }
	}
}
