/*
 * Draws each shape in the list with one shared Paint, first setting that paint's colour and its
 * fill or stroke style from the shape. Later shapes cover earlier ones.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace EVTARA.FIT.FiberChek.Mobile.UI
{
    /// <summary>
    /// Draws its shapes, in order. With NormalizeCoordinates the shapes' coordinates span NormalizingWidth by
    /// NormalizingHeight and are scaled to the view's size.
    /// </summary>
    public class ShapeView : View
    {
        public ShapeView(Context context)
            : base(context)
        {
        }

        public ShapeView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>
        /// Adding or removing shapes does not redraw the view by itself.
        /// </summary>
        public List<Shape> Shapes { get; } = new List<Shape>();

        public bool NormalizeCoordinates { get; set; }

        public float NormalizingWidth { get; set; }

        public float NormalizingHeight { get; set; }

        protected override void OnDraw(Canvas canvas)
        {
            // The scale is the view size over the normalizing size: Width 400 over
            // NormalizingWidth 100 gives 4. It stays 1 when normalizing is off or the size is not
            // positive, so coordinates are then pixels.
            float scaleX = NormalizeCoordinates && NormalizingWidth > 0 ? Width / NormalizingWidth : 1;
            float scaleY = NormalizeCoordinates && NormalizingHeight > 0 ? Height / NormalizingHeight : 1;
            // One anti-aliased paint serves every shape; each shape's settings overwrite the
            // previous shape's.
            var paint = new Paint { AntiAlias = true };
            foreach (var shape in Shapes)
            {
                paint.Color = shape.Color;
                paint.SetStyle(shape.Fill ? Paint.Style.Fill : Paint.Style.Stroke);
                shape.Draw(canvas, scaleX, scaleY, paint);
            }
        }
    }
}
