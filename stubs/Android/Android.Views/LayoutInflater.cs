// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    /// <summary>
    /// Builds views from the app's layout files (see Resources.Register). An element names a view by its class:
    /// a framework one by its simple name (TextView), any other by its full name, in any case
    /// (android.support.v7.widget.Toolbar, EVTARA.FIT.FiberChek.Mobile.CustomButton); each is made with its
    /// (Context, IAttributeSet) constructor. A fragment element adds its fragment to the activity.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        private readonly Context _context;

        private LayoutInflater(Context context)
        {
            _context = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public static LayoutInflater FromContext(Context context)
        {
            return From(context);
        }

        public Context Context { get { return _context; } }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            // Any framework layout (package id 0x01) becomes a bare TextView with id Text1 here,
            // whatever layout is named; Android inflates the named layout itself.
            if (resource >> 24 == 0x01)
                return Attach(new TextView(_context) { Id = Android.Resource.Id.Text1 }, root, attachToRoot);
            var xml = Resources.LoadXml(resource, "layout");
            // A merge layout is not checked here; Android throws InflateException unless root is
            // non-null and attachToRoot is true.
            if (xml.Name.LocalName == "merge")
            {
                AddChildren(xml, root);
                return root;
            }
            var view = CreateView(xml);
            if (root != null)
                view.LayoutParameters = root.GenerateLayoutParams(new XmlAttributeSet(xml));
            AddChildren(xml, view as ViewGroup);
            return Attach(view, root, attachToRoot);
        }

        private static View Attach(View view, ViewGroup root, bool attachToRoot)
        {
            if (root == null || !attachToRoot)
                return view;
            root.AddView(view);
            return root;
        }

        private void AddChildren(XElement xml, ViewGroup parent)
        {
            foreach (var e in xml.Elements())
            {
                if (e.Name.LocalName == "fragment")
                {
                    var attrs = new XmlAttributeSet(e);
                    var fragment = (Android.App.Fragment)Activator.CreateInstance(FindType(attrs["name"] ?? attrs.GetAttributeValue(null, "class")));
                    ((Android.App.Activity)_context).FragmentManager.AddFromLayout(fragment, Resources.GetIdentifier(attrs["id"]), parent);
                    continue;
                }
                var child = CreateView(e);
                AddChildren(e, child as ViewGroup);
                parent.AddView(child);
            }
        }

        private View CreateView(XElement e)
        {
            var attrs = new XmlAttributeSet(e);
            return (View)Activator.CreateInstance(FindType(e.Name.LocalName), _context, attrs);
        }

        private static Type FindType(string name)
        {
            lock (_types)
            {
                Type type;
                if (!_types.TryGetValue(name, out type))
                {
                    // Names match in any case, and an unknown name throws
                    // InvalidOperationException from First; Android matches case exactly and
                    // throws InflateException.
                    var names = name.Contains('.') ? new[] { name } : new[] { "Android.Widget." + name, "Android.Views." + name, "Android.Webkit." + name };
                    type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                        .First(t => names.Any(n => string.Equals(t.FullName, n, StringComparison.OrdinalIgnoreCase)));
                    _types[name] = type;
                }
                return type;
            }
        }
    }
}
