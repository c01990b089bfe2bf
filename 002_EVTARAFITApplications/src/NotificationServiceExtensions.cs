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
    }
}
