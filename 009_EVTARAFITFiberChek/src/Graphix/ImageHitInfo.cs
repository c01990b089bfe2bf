/*
 * Carries the text, search point, hit point and item as public fields, with no behavior.
 */
using System;
using System.Drawing;

namespace EVTARA.FIT.FiberChek.Graphix
{
	public class ImageHitInfo
	{
		public string Text;
		public Point SearchPoint;
		public Point HitPoint;
		public Object Item;
	}

}
