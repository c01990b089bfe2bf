/*
 * Declares a validator whose failures are reported through the ValidationFailed event.
 */
using System;

namespace EVTARA.FIT.Applications
{
    public interface IValidateInputs
    {
        bool ValidateInputs();
        event EventHandler<ValidationFailedEventArgs> ValidationFailed;
    }
}
