using System.ComponentModel;
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.Config
{
    /// <summary>
    /// This configuration file needs to be generic for the desktop and mobile apps.
    /// It should only contain things that can have consistent behavior/meaning and configuration across
    /// all devices.
    /// </summary>
    public interface IFCProAppConfig : INotifyPropertyChanged, INotifySettingChanged
    {
        IOPM OPM { get; }
    }

    public interface IOPM : INotifyPropertyChanged, INotifySettingChanged
    {
        System.Collections.ObjectModel.ReadOnlyCollection<System.TimeSpan> AvailableAutoLogIntervals { get; }
        int BriefButtonPressDurMS { get; }
        int ButtonHoldDurMS { get; }
        int RequestReadingIntervalMS { get; }
        int PauseReadingDurMS { get; }
    }
}
