/*
 * Workflow for capturing images from a live view. It offers commands to capture, to go back to
 * live, and to save an image under a string argument. It exposes whether the view is live and the
 * last captured image, and raises events on each capture and each return to live.
 */
using System;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Commanding;
using System.ComponentModel;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    public interface ICaptureWorkflow : INotifyPropertyChanged, IInspectionWorkflow
    {
        ICATCommand Capture { get; }
        ICATCommand GoLive { get; }
        ICATCommand<String> SaveImage { get; }
            
        bool IsLive { get; }
        FCProImage LastCapturedImage { get; }

        IEvent<FCProImage> ImageCapturedEvent { get; }
        IEvent GoLiveEvent { get; }

    }
}
