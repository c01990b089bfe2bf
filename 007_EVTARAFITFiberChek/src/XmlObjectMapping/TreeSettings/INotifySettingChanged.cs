namespace XmlObjectMapping.TreeSettings
{
    /// <summary>
    /// Notifies that a setting somewhere in a settings branch changed.
    /// </summary>
    public interface INotifySettingChanged
    {
        event SettingChangedEventHandler SettingChanged;
    }
}
