/*
 * Delegate that takes an XmlElement, may rewrite text through ref, and returns a bool.
 */
using System.Xml;

namespace EVTARA.FIT.DotNetCommons
{
    public delegate bool ProcessStringCallback(XmlElement e, ref string text);
}
