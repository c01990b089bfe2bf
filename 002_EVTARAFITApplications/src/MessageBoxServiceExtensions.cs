/*
 * Convenience overloads of IMessageBoxService.Show that fill in defaults and forward to the
 * four-argument Show. An omitted caption becomes an empty string, an omitted type becomes
 * MessageBoxType.Normal, and an omitted response set becomes MessageBoxResponse.OK.
 */
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Applications
{
    public static class MessageBoxServiceExtensions
    {
        /// <summary>
        /// Only the caption is defaulted here; the given type is passed through.
        /// </summary>
        public static MessageBoxResponse Show(this IMessageBoxService service,
                                              string message, MessageBoxResponse possibleResponses,
                                              MessageBoxType messageBoxType)
        {
            return service.Show(message, "", possibleResponses, messageBoxType);
        }

        public static MessageBoxResponse Show(this IMessageBoxService service,
                                              string message, string caption, MessageBoxResponse possibleResponses)
        {
            return service.Show(message, caption, possibleResponses, MessageBoxType.Normal);
        }

        public static MessageBoxResponse Show(this IMessageBoxService service,
                                              string message, MessageBoxResponse possibleResponses)
        {
            return service.Show(message, "", possibleResponses, MessageBoxType.Normal);
        }

        /// <summary>
        /// Simplest form, e.g. Show("Saved") becomes Show("Saved", "", MessageBoxResponse.OK,
        /// MessageBoxType.Normal).
        /// </summary>
        public static MessageBoxResponse Show(this IMessageBoxService service, string message)
        {
            return service.Show(message, "", MessageBoxResponse.OK, MessageBoxType.Normal);
        }
     
    }
}
