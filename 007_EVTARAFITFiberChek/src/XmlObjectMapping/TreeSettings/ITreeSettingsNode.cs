namespace XmlObjectMapping.TreeSettings
{
    /// <summary>
    /// A branch of a settings tree that can be deep-copied.
    /// </summary>
    public interface ITreeSettingsNode
    {
        /// <summary>
        /// A detached deep copy of this branch (changes to it don't reach this branch or its parents).
        /// </summary>
        ITreeSettingsNode Clone();

        /// <summary>
        /// Overwrites the settings of this branch with those of the other one, raising change notifications.
        /// </summary>
        void CopyFrom(ITreeSettingsNode other);
    }
}
