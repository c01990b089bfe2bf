/*
 * Contract for a view with a settable captured FCProImage and a settable event carrying FCProImage
 * values.
 */
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Application
{
    public interface ICapturedImageView
    {
        IEvent<FCProImage> ImageCapturedEvent { get; set; }
        FCProImage CapturedImage { get; set; }
    }

}
