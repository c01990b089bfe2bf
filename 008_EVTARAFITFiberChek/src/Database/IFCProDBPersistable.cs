/*
 * Contract for objects that convert to and from XML elements.
 */
using System.Xml.Linq;

namespace EVTARA.FIT.FiberChek.Database
{
	internal interface IFCProDBPersistable
	{
		XElement ToXElement();
		void FromXElement(XElement e);

		XElement XSource { get; set; }

		void UpdateXSource();
	}
}
