using System;

using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Application
{
    /// <summary>
    /// Interface for received or updated status messages.  Implementations
    /// of this call typically will present a received status message
    /// to the user.
    /// </summary>
    [Obsolete("Use INotificationService")]
    public interface IStatusMessageHandler
    {
        /// <summary>
        /// Called when a new status message needs to be handled.
        /// </summary>
        /// <param name="text">Localized message text to be displayed.</param>
        void PostMessage(LocalizedString text);
        /// <summary>
        /// Called when a new status message needs to be handled.
        /// </summary>
        void PostText(string text);

        /// <summary>
        /// Called when the application wants to clear the status message.
        /// </summary>
        void ClearMessage();
    }
}
