// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System.Xml.Linq;

namespace Android.Util
{
    /// <summary>The attributes of one element of a layout file.</summary>
    internal sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        public const string AndroidNamespace = "http://schemas.android.com/apk/res/android";

        private readonly XElement _element;

        public XmlAttributeSet(XElement element)
        {
            _element = element;
        }

        public string GetAttributeValue(string namespaceURI, string name)
        {
            return (string)_element.Attribute(XName.Get(name, namespaceURI ?? ""));
        }

        /// <summary>An android: attribute, with a @type/name reference resolved to its value.</summary>
        public string this[string name]
        {
            get { return Android.Content.Res.Resources.Resolve(GetAttributeValue(AndroidNamespace, name)); }
        }
    }
}
