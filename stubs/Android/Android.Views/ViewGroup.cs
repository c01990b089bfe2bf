// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;

namespace Android.Views
{
    /// <summary>A view that holds child views.</summary>
    public abstract class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public int ChildCount { get { return _children.Count; } }

        public View GetChildAt(int index)
        {
            return index >= 0 && index < _children.Count ? _children[index] : null;
        }

        public virtual void AddView(View child)
        {
            AddView(child, -1);
        }

        public virtual void AddView(View child, int index)
        {
            // A child that already has a parent is added again here without any check, while
            // Android throws an IllegalStateException for it.
            child.Parent = this;
            _children.Insert(index < 0 ? _children.Count : index, child);
        }

        public virtual void AddView(View child, LayoutParams @params)
        {
            child.LayoutParameters = @params;
            AddView(child);
        }

        public void UpdateViewLayout(View view, LayoutParams @params)
        {
            // The view is not checked to be a child of this group here; Android throws an
            // IllegalArgumentException for a view that is not its child.
            view.LayoutParameters = @params;
        }

        public virtual void RemoveView(View view)
        {
            if (!_children.Remove(view))
                return;
            // A focused view removed from its window loses the focus.
            var focused = view.FindFocus();
            if (focused != null)
                focused.ClearFocus();
            view.Parent = null;
        }

        public virtual void RemoveViewAt(int index)
        {
            RemoveView(_children[index]);
        }

        public virtual void RemoveAllViews()
        {
            while (_children.Count > 0)
                RemoveViewAt(0);
        }

        /// <summary>Lays each child out over the whole of this group (the stand-in measures nothing).</summary>
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            foreach (var child in _children.ToArray())
                child.Layout(0, 0, right - left, bottom - top);
        }

        /// <summary>The layout params of this group's kind for a child, from its layout_width and layout_height.</summary>
        public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            var xml = (XmlAttributeSet)attrs;
            return new LayoutParams(LayoutParams.Size(xml["layout_width"]), LayoutParams.Size(xml["layout_height"]));
        }

        internal override View FindViewTraversal(Predicate<View> match)
        {
            if (match(this))
                return this;
            foreach (var child in _children)
            {
                var v = child.FindViewTraversal(match);
                if (v != null)
                    return v;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height)
            {
            }

            public int Width { get; set; }

            public int Height { get; set; }

            internal static int Size(string value)
            {
                // Any other value, such as a fixed size like 48dp, gives WrapContent here, while
                // Android keeps that size in pixels.
                return value == "match_parent" || value == "fill_parent" ? MatchParent : WrapContent;
            }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }
        }
    }
}
