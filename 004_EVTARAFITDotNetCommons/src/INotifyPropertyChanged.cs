/*
 * Adds a generic PropertyChanged event, hiding the base event, and declares its handler delegate.
 */
namespace EVTARA.FIT.DotNetCommons
{
    public interface INotifyPropertyChanged<T> : System.ComponentModel.INotifyPropertyChanged
    {
        new event PropertyChangedEventHandler<T> PropertyChanged;
    }

    public delegate void PropertyChangedEventHandler<T>(object sender, PropertyChangedEventArgs<T> args);
}
