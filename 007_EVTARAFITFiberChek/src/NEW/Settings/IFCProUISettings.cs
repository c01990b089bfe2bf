/*
 * Base UI settings, extended by the mobile UI settings, holding a culture string with change
 * notification.
 */
using System.ComponentModel;
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public interface IFCProUISettings : INotifyPropertyChanged, INotifySettingChanged
    {
        string Culture { get; set; }
    }
}
