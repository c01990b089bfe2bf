namespace EVTARA.FIT.Applications
{
    public static class NotificationServiceExtensions
    {
        /// <summary>
        /// Posts a busy item of the type code and message; the caller dismisses it when the work is done.
        /// </summary>
        public static BusyItem PostBusyItem(this INotificationService service, string typeCode, string message = null)
        {
            var item = new BusyItem(typeCode, message);
            service.PostBusyItem(item);
            return item;
        }

        /// <summary>
        /// Dismisses the item if there is one, and forgets it.
        /// </summary>
        public static void TryDismissItem<T>(this INotificationService service, ref T item) where T : Notification
        {
            if (item != null)
            {
                item.Dismiss();
                item = null;
            }
        }
    }
}
