/*
 * Base of the settings tree items: it holds each item's name and change callback, and the shared
 * conversion between values and XML. Scalars go through their type's TypeConverter in invariant
 * culture. Dictionaries become one Item element per entry, with Key and Value children, and are
 * read back recursively into a Dictionary. Derived items implement ToXElement and FromXElement,
 * and call OnChanged to report a change with their Name as the property name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;

namespace XmlObjectMapping.TreeSettings
{
    /// <summary>
    /// A named element of a settings tree (a node or a leaf) that is mapped to one XML element.
    /// Values are written as their invariant text; dictionaries as Item elements holding a Key and a Value.
    /// </summary>
    public abstract class TreeSettingsItem
    {
        private readonly PropertyChangedEventHandler _changed;

        protected TreeSettingsItem(string name, PropertyChangedEventHandler changed)
        {
            Name = name;
            _changed = changed;
        }

        /// <summary>
        /// Look-up name, unique among its siblings.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The element name a parent looks up when reading; by default the same as Name.
        /// </summary>
        internal virtual string XName
        {
            get { return Name; }
        }

        public abstract XElement ToXElement();

        /// <exception cref="TreeSettingsParsingException"/>
        public abstract void FromXElement(XElement xelement);

        internal virtual void CopyValueFrom(TreeSettingsItem other)
        {
            // The default copy is a round trip through XML, so it passes through FromXElement and
            // any change reporting it does.
            FromXElement(other.ToXElement());
        }

        protected void OnChanged()
        {
            if (_changed != null)
            {
                _changed(this, new PropertyChangedEventArgs(Name));
            }
        }

        protected static XElement ValueToXElement(string name, object value)
        {
            if (value == null)
            {
                // A null value gives no element; XElement content ignores null, so the setting or
                // dictionary Value is left out of the XML.
                return null;
            }
            IDictionary dictionary = value as IDictionary;
            if (dictionary == null)
            {
                return new XElement(name, TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value));
            }
            XElement element = new XElement(name);
            foreach (DictionaryEntry entry in dictionary)
            {
                // E.g. { "a": 1 } gives <Name><Item><Key>a</Key><Value>1</Value></Item></Name>.
                element.Add(new XElement("Item", ValueToXElement("Key", entry.Key), ValueToXElement("Value", entry.Value)));
            }
            return element;
        }

        protected static object ValueFromXElement(XElement xelement, Type type)
        {
            if (xelement == null)
            {
                return null;
            }
            Type definition = type.IsGenericType ? type.GetGenericTypeDefinition() : null;
            // Both IDictionary<,> and Dictionary<,> are read into a new Dictionary<,>; any other
            // type is parsed from the element's text.
            if (definition != typeof(IDictionary<,>) && definition != typeof(Dictionary<,>))
            {
                return ValueFromString(xelement.Value, type, xelement.Name.LocalName);
            }
            Type[] keyValue = type.GetGenericArguments();
            IDictionary dictionary = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(keyValue));
            foreach (XElement item in xelement.Elements("Item"))
            {
                // A repeated key overwrites the earlier entry; a missing Value element stores
                // null.
                dictionary[ValueFromXElement(item.Element("Key"), keyValue[0])] = ValueFromXElement(item.Element("Value"), keyValue[1]);
            }
            return dictionary;
        }

        protected static object ValueFromString(string text, Type type, string name)
        {
            try
            {
                return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
            }
            catch (Exception ex)
            {
                // Any converter failure becomes a TreeSettingsParsingException naming the element,
                // the text and the type, with the original as inner exception.
                throw new TreeSettingsParsingException(string.Format("Setting '{0}': '{1}' is not a {2}.", name, text, type.Name), ex);
            }
        }
    }
}
