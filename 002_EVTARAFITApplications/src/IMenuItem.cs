/*
 * Declares a read-only menu entry: header, command, visibility, enabled state and nested child
 * entries.
 */
using EVTARA.FIT.Applications.Commanding;
using System.Collections.ObjectModel;

namespace EVTARA.FIT.Applications
{
    public interface IMenuItem
    {
        string Header { get; }
        ICATCommand Command { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        ReadOnlyObservableCollection<IMenuItem> Children { get; }
    }
}
