/*
 * Obsolete in favour of INotificationService; exposes a settable IsBusy flag with property-change
 * notification.
 */
using System;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application
{
    [Obsolete("Use INotificationService")]
    public interface IApplicationStatus : INotifyPropertyChanged
    {
        bool IsBusy { get; set; }
    }
}
