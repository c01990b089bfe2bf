using System.ComponentModel;
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public enum ScreenOrientation
    {
        Portrait,
        Landscape,
        ReversePortrait,
        ReverseLandscape,
        Auto
    }

    public interface IFCMobileUISettings : IFCProUISettings, INotifyPropertyChanged, INotifySettingChanged
    {
        ScreenOrientation PreferredOrientation { get; set; }
        bool UseSystemOrientation{ get; set; }
    }
}
