using System.ComponentModel;
using EVTARA.FIT.Applications;

namespace EVTARA.FIT.FiberChek.Mobile
{
    /// <summary>
    /// The app's notification service: the busy and error notifications posted to it, shown by the screens that
    /// watch its properties (the busy overlay shows TopBusyMessage while IsBusy).
    /// </summary>
    public class NotificationServiceImpl : NotificationServiceBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public new bool IsBusy
        {
            get { return base.IsBusy; }
        }

        public new string TopBusyMessage
        {
            get { return base.TopBusyMessage; }
        }

        protected override void OnTopBusyMessageChanged()
        {
            OnPropertyChanged("TopBusyMessage");
        }

        protected override void OnTopBusyTypeCodeChanged()
        {
            OnPropertyChanged("TopBusyTypeCode");
        }

        protected override void OnIsBusyChanged()
        {
            OnPropertyChanged("IsBusy");
        }

        protected override void OnTopErrorMessageChanged()
        {
            OnPropertyChanged("TopErrorMessage");
        }

        protected override void OnTopErrorTypeCodeChanged()
        {
            OnPropertyChanged("TopErrorTypeCode");
        }

        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
