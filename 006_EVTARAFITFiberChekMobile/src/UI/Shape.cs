using Android.Graphics;

namespace EVTARA.FIT.FiberChek.Mobile.UI
{
    /// <summary>
    /// A figure a ShapeView draws, filled or outlined in its colour.
    /// </summary>
    public abstract class Shape
    {
        public bool Fill { get; set; }

        public Color Color { get; set; }

        /// <summary>Draws the shape, its coordinates scaled by scaleX and scaleY.</summary>
        public abstract void Draw(Canvas canvas, float scaleX, float scaleY, Paint paint);
    }
}
