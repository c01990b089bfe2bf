/*
 * Autofocus settings: whether autofocus runs when a fiber is inserted, and whether a test follows
 * it.
 */
using System.ComponentModel;
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public interface IAutoFocus : INotifyPropertyChanged, INotifySettingChanged
    {
        bool RunOnInsert { get; set; }
        bool TestOnAutoFocus { get; set; }
    }
}
