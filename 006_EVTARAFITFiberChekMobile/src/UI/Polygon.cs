/*
 * Holds a flat array of alternating x and y values and, on Draw, traces them as one closed path
 * scaled on each axis.
 */
using Android.Graphics;

namespace EVTARA.FIT.FiberChek.Mobile.UI
{
    /// <summary>
    /// A closed polygon through points given as x, y pairs.
    /// </summary>
    public class Polygon : Shape
    {
        private float[] _points = new float[0];

        /// <summary>
        /// The array is kept by reference, not copied, and must not be null.
        /// </summary>
        public void SetPoints(float[] points)
        {
            _points = points;
        }

        public override void Draw(Canvas canvas, float scaleX, float scaleY, Paint paint)
        {
            // Fewer than four values, which is two points, draws nothing. For example, {0,0, 10,0,
            // 10,10} with scales 2 and 1 gives (0,0), (20,0), (20,10), closed back to (0,0). A
            // trailing odd value is skipped by the i + 1 test.
            if (_points.Length < 4)
                return;
            var path = new Path();
            path.MoveTo(_points[0] * scaleX, _points[1] * scaleY);
            for (int i = 2; i + 1 < _points.Length; i += 2)
                path.LineTo(_points[i] * scaleX, _points[i + 1] * scaleY);
            path.Close();
            canvas.DrawPath(path, paint);
        }
    }
}
