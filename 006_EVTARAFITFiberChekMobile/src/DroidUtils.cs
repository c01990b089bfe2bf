using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

using Android.Content;
using Android.Views;
using Android.Widget;

namespace EVTARA.FIT.FiberChek.Mobile
{
    /// <summary>
    /// Helpers for laying out, measuring and dumping Android views. Frames are relative to the
    /// parent view, as Left and Top are.
    /// </summary>
    public static class DroidUtils
    {
        public static ViewGroup.LayoutParams MatchParentLayoutParams()
        {
            return new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        }

        /// <summary>
        /// Writes the whole tree under the view to the console, one line per view, starting on a
        /// new line.
        /// </summary>
        public static void PrintViewTree(View view)
        {
            var sb = new StringBuilder();
            DroidUtils.PrintViewTree(view, 0, sb);
            Console.WriteLine("{0}{1}", Environment.NewLine, sb.ToString());
        }

        /// <summary>
        /// Depth-first, pre-order: a view is printed before its children, each level indented one
        /// step deeper.
        /// </summary>
        private static void PrintViewTree(View view, int level, StringBuilder sb)
        {
            DroidUtils.PrintViewInfo(view, level, sb);

            var viewGroup = view as ViewGroup;
            if (viewGroup != null)
            {
                for (int i = 0; i < viewGroup.ChildCount; i++)
                {
                    DroidUtils.PrintViewTree(viewGroup.GetChildAt(i), level+1, sb);
                }
            }
        }

        private static void PrintViewInfo(View view, int level, StringBuilder sb)
        {
            // Four spaces per level, so level 2 indents by 8.
            var s = new StringBuilder(level * 4);
            for (int i = 0; i < level; i++)
            {
                s.Append("    ");
            }

            sb.AppendLine(s + DroidUtils.FormatView(view));
        }

        private static string FormatView(View view)
        {
            string information;
            // Doubled braces print literal braces, e.g. "Button: x,y = {10, 20} | w,h =  {100,
            // 40}".
            information = string.Format("{0}: x,y = {{{1}, {2}}} | w,h =  {{{3}, {4}}}",
                                        view.GetType().Name, view.GetX(), view.GetY(), view.Width, view.Height);
            // Button and other TextView subclasses also get their text.
            if (view is TextView)
            {
                information += string.Format(" | text = {0}", ((TextView)view).Text);
            }
            if (view.Id != 0)
            {
                information += string.Format(" | id = {0}", view.Id);
            }

            return information;
        }

        /// <summary>
        /// Post-order: each child's descendants come before the child itself. The view itself is
        /// not included, and a view that is not a ViewGroup yields nothing.
        /// </summary>
        public static IEnumerable<View> GetChildren(this View view)
        {
            var viewGroup = view as ViewGroup;
            if (viewGroup != null)
            {
                for (int i = 0; i < viewGroup.ChildCount; i++)
                {
                    var child = viewGroup.GetChildAt(i);
                    foreach (var ci in child.GetChildren())
                    {
                        yield return ci;
                    }
                    yield return child;
                }
            }
        }

        /// <summary>
        /// Stops at the first parent that is not a View, such as the root of the window hierarchy.
        /// </summary>
        public static IEnumerable<View> GetAncestors(this View view)
        {
            var parent = view.Parent as View;
            while (parent != null)
            {
                yield return parent;
                parent = parent.Parent as View;
            }
        }

        public static Rectangle GetFrame(this View view)
        {
            return new Rectangle(view.Left, view.Top, view.Width, view.Height);
        }

        public static void SetFrame(this View view, Rectangle rect)
        {
            // Rectangle holds a width and height but Layout takes right and bottom, e.g. {10, 20,
            // 30, 40} lays out at (10, 20, 40, 60).
            view.Layout(rect.X, rect.Y, rect.Right, rect.Bottom);
        }

        /// <summary>
        /// Initializes the density scale factor. This method must be called in the main activity, prior to
        /// entering the main activity window. Suggested place is the OnCreate method of the main activity. This is required
        /// for the app to have correct images.
        /// </summary>
        /// <param name="context">The context of the application.</param>
        public static void ConfigureDPScaleFactor(Context context)
        {
            // Until this runs the factor is 0, so DpToPx returns 0 and PxToDp divides by zero.
            DPScaleFactor = context.Resources.DisplayMetrics.Density;
        }

        /// <summary>
        /// Gets the density scale factor.
        /// </summary>
        public static float DPScaleFactor { get; private set; }

        public static int DpToPx(this double dp)
        {
            // Adding 0.5 before the cast rounds to nearest for non-negative results: 3 dp at
            // density 1.5 gives 4.5 + 0.5 = 5 px. The cast truncates toward zero, so negative
            // values do not round the same way.
            return (int)(dp * DPScaleFactor + 0.5);
        }

        /// <summary>
        /// Gets the number of device independent pixels based on the pixel size.
        /// </summary>
        /// <param name="px">The pixel size.</param>
        /// <returns>The number of device independent pixels.</returns>
        public static float PxToDp(int px)
        {
            return px / DPScaleFactor;
        }

        /// <summary>
        /// Gets the number of pixels based on the number of device independent pixels.
        /// </summary>
        /// <param name="dp">The number of device independent pixels.</param>
        /// <returns>The number of pixels.</returns>
        public static int DpToPx(this float dp)
        {
            return ((double)dp).DpToPx();
        }

        /// <summary>
        /// Gets the number of pixels based on the number if device independent pixels.
        /// </summary>
        /// <param name="dp">The number if device independent pixels.</param>
        /// <returns>The number of pixels.</returns>
        public static int DpToPx(this int dp)
        {
            return ((double)dp).DpToPx();
        }

        public static RectangleF GetFrameDp(this View view)
        {
            return new RectangleF(PxToDp(view.Left), PxToDp(view.Top), PxToDp(view.Width), PxToDp(view.Height));
        }

        public static void SetFrameDp(this View view, RectangleF rect)
        {
            // Each edge is rounded on its own, so at density 1.5 a rect from X 1 to Right 2
            // becomes 2 to 3 px, 1 px wide, while 1 dp alone converts to 2 px.
            view.Layout(rect.X.DpToPx(), rect.Y.DpToPx(), rect.Right.DpToPx(), rect.Bottom.DpToPx());
        }

        public static float GetLeftDp(this View view)
        {
            return PxToDp(view.Left);
        }

        public static float GetTopDp(this View view)
        {
            return PxToDp(view.Top);
        }

        public static float GetWidthDp(this View view)
        {
            return PxToDp(view.Width);
        }

        public static float GetHeightDp(this View view)
        {
            return PxToDp(view.Height);
        }
    }
}
