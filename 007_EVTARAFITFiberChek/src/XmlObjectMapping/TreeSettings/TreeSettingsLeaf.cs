/*
 * Holds one typed value that reports a change only when the value really differs, whether it is
 * set directly, read from XML or copied from another leaf.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;

namespace XmlObjectMapping.TreeSettings
{
    /// <summary>
    /// A single typed setting; its default is given as the XML text of the value.
    /// </summary>
    public class TreeSettingsLeaf<T> : TreeSettingsItem
    {
        private T _value;

        public TreeSettingsLeaf(string name, PropertyChangedEventHandler changed, string defaultValue = null)
            : base(name, changed)
        {
            if (defaultValue != null)
            {
                // The default is parsed like XML text and stored in the field, so construction
                // reports no change; without a default the value is default(T).
                _value = (T)ValueFromString(defaultValue, typeof(T), name);
            }
        }

        public T Value
        {
            get { return _value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                {
                    return;
                }
                _value = value;
                OnChanged();
            }
        }

        public override XElement ToXElement()
        {
            return ValueToXElement(Name, _value);
        }

        public override void FromXElement(XElement xelement)
        {
            Value = (T)ValueFromXElement(xelement, typeof(T));
        }

        internal override void CopyValueFrom(TreeSettingsItem other)
        {
            // Copies the value directly instead of the base XML round trip; a reference value such
            // as a dictionary is then shared by both leaves.
            Value = ((TreeSettingsLeaf<T>)other).Value;
        }
    }
}
