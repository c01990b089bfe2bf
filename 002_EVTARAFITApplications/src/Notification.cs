/*
 * Holds a notification's type code and message, which derived types set, and lets it be dismissed
 * once, telling listeners through the Dismissed event.
 */
using System;
using System.ComponentModel;

namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// A message posted to the notification service, shown until it is dismissed.
    /// </summary>
    public abstract class Notification : INotifyPropertyChanged
    {
        protected string _message;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler Dismissed;

        public string TypeCode { get; protected set; }

        public string Message
        {
            get { return _message; }
        }

        public bool IsDismissed { get; private set; }

        public void Dismiss()
        {
            // A second Dismiss returns here, so Dismissed is raised at most once per notification,
            // and IsDismissed never goes back to false.
            if (IsDismissed)
            {
                return;
            }
            IsDismissed = true;
            if (Dismissed != null)
            {
                Dismissed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Lets derived types announce changes to the properties they own, such as Message through
        /// _message.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
