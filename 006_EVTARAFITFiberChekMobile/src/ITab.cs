/*
 * Contract for a main-screen tab: its kind, title and whether it is selectable.
 */
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Mobile
{
    public interface ITab : INotifyPropertyChanged
    {
        TabType Type { get; }

        string Title { get; }

        bool IsEnabled { get; }
    }
}
