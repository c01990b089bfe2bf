/*
 * Obsolete typed property-change notification made of a delegate with typed arguments and an
 * interface that adds a typed PropertyChanged event. Because the standard untyped event has the
 * same name, implementers must implement at least one of the two explicitly.
 */
using System;
using System.ComponentModel;

namespace EVTARA.FIT.Devices
{
    [Obsolete("Duplicate of delegate PropertyChangedEventHandler<T> in DotNetCommons.")]
    public delegate void PropertyChangeEventHandler<T>(object sender, PropertyChangedEventArgs<T> args);

    [Obsolete("Duplicate of interface INotifyPropertyChanged<T> in DotNetCommons.")]
    public interface INotifyPropertyChanged<T> : INotifyPropertyChanged
    {
        event PropertyChangeEventHandler<T> PropertyChanged;
    }
}
