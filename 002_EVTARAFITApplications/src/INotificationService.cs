/*
 * Declares a service for posting busy items, error notifications and toasts, and dismissing busy
 * items.
 */
namespace EVTARA.FIT.Applications
{
    public interface INotificationService
    {
        void PostBusyItem(BusyItem item);
        void PostErrorNotification(ErrorNotification item);
        void DismissAllBusyItems();
        void PostToast(ToastNotification item);
    }
}
