/*
 * Screen orientation choices and the mobile UI settings built on the base UI settings.
 */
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
        Auto,
        /// <summary>
        /// The aliases reuse earlier values, so NotSet, System and FULL_SENSOR all equal Auto, and
        /// PortraitUp equals Portrait.
        /// </summary>
        PortraitUp = Portrait,
        LandscapeLeft = Landscape,
        PortraitDown = ReversePortrait,
        LandscapeRight = ReverseLandscape,
        NotSet = Auto,
        System = Auto,
        FULL_SENSOR = Auto
    }

    public interface IFCMobileUISettings : IFCProUISettings, INotifyPropertyChanged, INotifySettingChanged
    {
        ScreenOrientation PreferredOrientation { get; set; }
        /// <summary>
        /// Kept apart from PreferredOrientation, so both can be set at the same time.
        /// </summary>
        bool UseSystemOrientation{ get; set; }
    }
}
