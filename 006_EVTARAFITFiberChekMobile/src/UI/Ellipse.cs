using Android.Graphics;

namespace EVTARA.FIT.FiberChek.Mobile.UI
{
    /// <summary>
    /// A circle around (centerX, centerY); it becomes an ellipse when the view scales x and y apart.
    /// </summary>
    public class Ellipse : Shape
    {
        private readonly float _centerX, _centerY, _radius;

        public Ellipse(float centerX, float centerY, float radius)
        {
            _centerX = centerX;
            _centerY = centerY;
            _radius = radius;
        }

        public override void Draw(Canvas canvas, float scaleX, float scaleY, Paint paint)
        {
            canvas.DrawCircle(_centerX * scaleX, _centerY * scaleY, _radius * System.Math.Min(scaleX, scaleY), paint);
        }
    }
}
