/*
 * Three Notification subclasses, each storing a type code and a message when constructed.
 */
using System;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications.Unity;

namespace EVTARA.FIT.Applications
{
    public class BusyItem : Notification
    {
        public BusyItem(string typeCode, string message)
        {
            TypeCode = typeCode;
            this.Message = message;
        }

        /// <summary>
        /// The setter raises a "Message" change notification only when the value actually differs,
        /// so assigning the same text again triggers no update.
        /// </summary>
        public string Message
        {
            get { return _message; }
            set
            {
				if (_message != value)
				{
					_message = value;
					NotifyPropertyChanged("Message");
				} 
            }
        }
    }

    public class ErrorNotification : Notification
    {
        public ErrorNotification(string typeCode, string message)
        {
            TypeCode = typeCode;
            // Stores the text in the _message field directly, without going through a property
            // setter.
            _message = message;
        }
    }

    public class ToastNotification : Notification
    {
        public ToastNotification(string typeCode, string message)
        {
            TypeCode = typeCode;
            _message = message;
        }
    }
}
