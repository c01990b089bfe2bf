// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System.Collections.Generic;

namespace Android.Graphics
{
    /// <summary>A figure of straight lines; it keeps its points.</summary>
    public class Path : Java.Lang.Object
    {
        public List<PointF> Points { get; } = new List<PointF>();

        public bool IsClosed { get; private set; }

        public void MoveTo(float x, float y)
        {
            Points.Clear();
            Points.Add(new PointF(x, y));
        }

        public void LineTo(float x, float y)
        {
            Points.Add(new PointF(x, y));
        }

        public void Close()
        {
            IsClosed = true;
        }
    }
}
