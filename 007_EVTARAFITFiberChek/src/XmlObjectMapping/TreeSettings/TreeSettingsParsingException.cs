using System;

namespace XmlObjectMapping.TreeSettings
{
    /// <summary>
    /// A setting's XML text could not be read as the setting's type.
    /// </summary>
    public class TreeSettingsParsingException : Exception
    {
        public TreeSettingsParsingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
