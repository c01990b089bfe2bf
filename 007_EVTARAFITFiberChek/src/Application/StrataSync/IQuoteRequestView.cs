/*
 * A view that shows a quote request model and returns a boolean outcome.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public interface IQuoteRequestView
    {
        bool Show(IQuoteRequestModel model);
    }
}
