namespace XmlObjectMapping.TreeSettings
{
    /// <summary>
    /// Raised by a settings node when a leaf in its branch changed; pathToLeaf is the dotted path from that node to the leaf.
    /// </summary>
    public delegate void SettingChangedEventHandler(ITreeSettingsNode sender, string pathToLeaf);
}
