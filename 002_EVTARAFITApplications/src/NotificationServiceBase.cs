/*
 * Keeps two stacks of notifications, one for busy items and one for errors, and turns changes at
 * the top of each stack into abstract callbacks for a derived class. Posting checks the item and
 * adds it to its stack, which then listens to the item's Dismissed and PropertyChanged events.
 * Dismissing an item or changing its Message recomputes the top, which is the most recently posted
 * item still held. For the busy stack, each top change also recomputes IsBusy, and OnIsBusyChanged
 * runs only when that flag actually flips.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Applications
{
    public abstract class NotificationServiceBase : INotificationService
    {
        private NotificationStack _busyStack;
        private NotificationStack _errorStack;
        private bool _isBusy;

        public NotificationServiceBase()
        {
            _busyStack = new NotificationStack();
            _busyStack.PropertyChanged += busyStack_PropertyChanged;
            _errorStack = new NotificationStack();
            _errorStack.PropertyChanged += errorStack_PropertyChanged;
        }

        /// <summary>
        /// Static, so the nested NotificationStack can use it for its warnings and traces as well.
        /// </summary>
        protected static ILogger Logger = LoggingService.GetLogger(typeof(NotificationServiceBase));

        public virtual void PostBusyItem(BusyItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (String.IsNullOrWhiteSpace(item.TypeCode))
            {
                throw new ArgumentException("Notification TypeCode cannot be null or white space.");
            }

            // PostItem only logs a warning for an item that is already dismissed or already
            // posted, so a repeat post does not throw.
            _busyStack.PostItem(item);
        }

        public void PostErrorNotification(ErrorNotification item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (String.IsNullOrWhiteSpace(item.TypeCode))
            {
                throw new ArgumentException("Notification TypeCode cannot be null or white space.");
            }
            _errorStack.PostItem(item);
        }

        public void DismissAllBusyItems()
        {
            _busyStack.DismissAll();
            // DismissAll unhooks every item before dismissing it, so item_Dismissed never runs for
            // them. Its TopMessage = null raises a change only if the top message was non-null, so
            // IsBusy is cleared here directly for the case where no event fires.
            IsBusy = false;
        }

        public void PostToast(ToastNotification item)
        {
            throw new NotImplementedException();
        }

        private void busyStack_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "TopMessage":
                    OnTopBusyMessageChanged();
                    // IsBusy is derived from the count after the top changes. Posting the first
                    // item makes the count 1, so IsBusy becomes true. Both cases can run for one
                    // refresh, but the IsBusy setter's guard raises OnIsBusyChanged only once.
                    IsBusy = _busyStack.Count > 0;
                    break;
                case "TopTypeCode":
                    OnTopBusyTypeCodeChanged();
                    IsBusy = _busyStack.Count > 0;
                    break;
            }            
        }

        private void errorStack_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "TopMessage":
                    OnTopErrorMessageChanged();
                    break;
                case "TopTypeCode":
                    OnTopErrorTypeCodeChanged();
                    break;
            }
        }

        protected string TopBusyMessage
        {
            get { return _busyStack.TopMessage; }
        }

        protected string TopBusyTypeCode
        {
            get { return _busyStack.TopTypeCode; }
        }

        protected bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // The equality guard limits OnIsBusyChanged to real transitions, from false to
                // true or from true to false.
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnIsBusyChanged();
                }
            }
        }

        protected string TopErrorMessage
        {
            get { return _errorStack.TopMessage; }
        }

        protected string TopErrorTypeCode
        {
            get { return _errorStack.TopTypeCode; }
        }

        protected abstract void OnTopBusyMessageChanged();

        protected abstract void OnTopBusyTypeCodeChanged();
        
        protected abstract void OnIsBusyChanged();

        protected abstract void OnTopErrorMessageChanged();

        protected abstract void OnTopErrorTypeCodeChanged();


        /// <summary>
        /// A list in posting order whose last element is the top. Dismissing an item in the middle
        /// removes it, but the top setters fire only if the top message or type code actually
        /// changes.
        /// </summary>
        protected class NotificationStack : INotifyPropertyChanged
        {
            private List<Notification> _items;
            private string _topMessage;
            private string _topTypeCode;

            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            public NotificationStack()
            {
                _items = new List<Notification>();
            }

            public string TopMessage
            {
                get { return _topMessage; }
                private set
                {
                    // The guard means that refreshing to the same value raises no PropertyChanged,
                    // so the owner's callbacks run only on real changes.
                    if (_topMessage != value)
                    {
                        _topMessage = value;
                        NotifyPropertyChanged("TopMessage");
                    }
                }
            }

            public string TopTypeCode
            {
                get { return _topTypeCode; }
                private set
                {
                    if (_topTypeCode != value)
                    {
                        _topTypeCode = value;
                        NotifyPropertyChanged("TopTypeCode");
                    }
                }
            }

            public int Count
            {
                get { return _items.Count; }
            }

            public void PostItem(Notification item)
            {
                // PostItem, DismissAll and item_Dismissed all lock the list. The top-change
                // events, and so the owner's callbacks, run while this lock is held.
                lock (_items)
                {
                    if (item.IsDismissed)
                    {
                        Logger.Warn("Posted Notification is already dismissed. TypeCode = \"{0}\"", item.TypeCode);
                        return;
                    }
                    // Contains uses the notification's own equality, so a second post of the same
                    // item is ignored.
                    if (_items.Contains(item))
                    {
                        Logger.Warn("Posted Notification is already in the list. TypeCode = \"{0}\"", item.TypeCode);
                        return;
                    }
                    Logger.Trace("NotificationService posting {0}, TypeCode = \"{1}\"", item.GetType().Name, item.TypeCode);
                    // The stack subscribes here so that the item's own Dismiss, or a change to its
                    // Message, comes back to this stack to update the list and the top.
                    item.Dismissed += item_Dismissed;
                    item.PropertyChanged += item_PropertyChanged;
                    _items.Add(item);
                    RefreshTop();
                }
            }

            public void DismissAll()
            {
                lock (_items)
                {
                    Logger.Trace("NotificationService dismissing all items");
                    // The list is copied and then cleared, so the loop walks the copy. Handlers
                    // are removed before Dismiss so that item_Dismissed does not remove items or
                    // refresh the top once per item.
                    List<Notification> temp = _items.ToList();
                    _items.Clear();
                    foreach (Notification item in temp)
                    {
                        item.Dismissed -= item_Dismissed;
                        item.PropertyChanged -= item_PropertyChanged;
                        item.Dismiss();
                    }
                    TopMessage = null;
                }
            }

            private void RefreshTop()
            {
                // The last item posted is the top. If A and then B are posted and B is dismissed,
                // the top falls back to A. If the list is empty, the result is null.
                Notification top = _items.LastOrDefault();
                if (top != null)
                {
                    TopMessage = top.Message;
                    TopTypeCode = top.TypeCode;
                }
                else
                {
                    // The chained assignment sets TopTypeCode first and then TopMessage, so the
                    // events are raised in that order.
                    TopMessage = TopTypeCode = null;
                }
            }

            private void item_Dismissed(object sender, EventArgs e)
            {
                lock (_items)
                {
                    Logger.Trace("NotificationService dismissed {0}, TypeCode = \"{1}\"", sender.GetType().Name, ((Notification)sender).TypeCode);
                    // The sender is removed and its handlers detached, so a later Dismiss of the
                    // same item has no effect on this stack.
                    _items.Remove((Notification)sender);
                    ((Notification)sender).Dismissed -= item_Dismissed;
                    ((Notification)sender).PropertyChanged -= item_PropertyChanged;                   
                    RefreshTop();
                }
            }

            private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Only a Message change refreshes the top; a change to any other property on an
                // item is ignored.
                if (e.PropertyName == "Message")
                {
                    RefreshTop();
                }
            }
        }
    }
}
