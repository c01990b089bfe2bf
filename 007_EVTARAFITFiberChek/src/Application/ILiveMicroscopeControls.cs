/*
 * Contract for live microscope controls with property-change notification: commands for the focus
 * motor, autofocus, view centre and panning, magnification, auto-centre and X panning, together
 * with magnification, auto-centre and live-video state.
 */
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.DotNetCommons;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application
{
    public interface ILiveMicroscopeControls : INotifyPropertyChanged
    {
        ICATCommand<int> MoveFocusMotor { get; }
        ICATCommand RunAutoFocus { get; }
        ICATCommand<double, double> SetViewCenter { get; }
        ICATCommand<double, double> PanViewCenter { get; }

        /// <summary>
        /// Magnification and IsAutoCenterOn are nullable, so implementers may report no value.
        /// </summary>
        MagnificationType? Magnification { get; }
        ICATCommand<MagnificationType> SetMagnification { get; }
        ICATCommand ToggleMagnification { get; }

        bool? IsAutoCenterOn { get; }
        ICATCommand<bool> SetIsAutoCenterOn { get; }

        bool IsLiveVideo { get; }
        ICATCommand<int> PhysicalPanX { get; }

        ICATCommand<int> AutoPanX { get; }
    }
}
