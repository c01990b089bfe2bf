// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Path = System.IO.Path;

namespace Android.Content.Res
{
    /// <summary>
    /// The app's resources: the host registers the app's generated Resource class and its resources folder
    /// (layout/, menu/, values/ ...; AndroidManifest.xml beside it). Ids are found by reflecting over the Resource
    /// class (and the framework's Android.Resource); values are read from values/*.xml, then, on a display at least
    /// 600 dp wide at its smallest (a tablet), from values-sw600dp/*.xml, whose values win.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        private static readonly Dictionary<int, string[]> _names = new Dictionary<int, string[]>();
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private static string _folder;
        private static XElement _manifest;

        internal static readonly Resources System = new Resources();

        static Resources()
        {
            AddIds(typeof(Android.Resource), "android:");
        }

        public static void Register(Type resourceClass, string resourcesFolder)
        {
            AddIds(resourceClass, "");
            _folder = resourcesFolder;
            var folders = Android.Views.Display.SmallestWidthDp >= 600 ? new[] { "values", "values-sw600dp" } : new[] { "values" };
            foreach (var file in folders.Where(f => Directory.Exists(Path.Combine(resourcesFolder, f)))
                .SelectMany(f => Directory.GetFiles(Path.Combine(resourcesFolder, f), "*.xml")))
                foreach (var e in XDocument.Load(file).Root.Elements())
                    _values[e.Name.LocalName + "/" + (string)e.Attribute("name")] = e.Value.Trim();
            _manifest = XDocument.Load(Path.Combine(resourcesFolder, "..", "AndroidManifest.xml")).Root;
        }

        private static void AddIds(Type resourceClass, string prefix)
        {
            foreach (var kind in resourceClass.GetNestedTypes())
                foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    var id = (int)f.GetValue(null);
                    _names[id] = new[] { kind.Name, f.Name };
                    _ids[prefix + kind.Name + "/" + f.Name] = id;
                }
        }

        /// <summary>The name of a resource id: its Resource class (Layout, Id, Drawable ...) and field name.</summary>
        internal static string[] GetName(int id)
        {
            string[] name;
            if (!_names.TryGetValue(id, out name))
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            return name;
        }

        /// <summary>The id of a reference as layout files write it: @id/name, @+id/name, @android:id/name, @layout/name ...</summary>
        internal static int GetIdentifier(string reference)
        {
            var s = reference.TrimStart('@', '+').Split('/');
            var kind = s[0].Replace("android:", "");
            kind = kind == "attr" ? "Attribute" : kind == "bool" ? "Boolean" : char.ToUpperInvariant(kind[0]) + kind.Substring(1);
            return _ids[(s[0].StartsWith("android:") ? "android:" : "") + kind + "/" + s[1]];
        }

        /// <summary>A layout file attribute's value: @string/name gives the string, anything else is left as written.</summary>
        internal static string Resolve(string value)
        {
            return value != null && value.StartsWith("@string/") ? _values["string/" + value.Substring(8)] : value;
        }

        /// <summary>The file of a layout or menu resource.</summary>
        internal static XElement LoadXml(int id, string folder)
        {
            return XDocument.Load(Path.Combine(_folder, folder, GetName(id)[1] + ".xml")).Root;
        }

        private string GetValue(int id, string type)
        {
            return _values[type + "/" + GetName(id)[1]];
        }

        internal string PackageName { get { return (string)_manifest.Attribute("package"); } }

        internal XElement Manifest { get { return _manifest; } }

        public DisplayMetrics DisplayMetrics
        {
            get
            {
                var metrics = new DisplayMetrics();
                new Android.Views.Display().GetRealMetrics(metrics);
                return metrics;
            }
        }

        public Configuration Configuration { get { return new Configuration(); } }

        public bool GetBoolean(int id)
        {
            return bool.Parse(GetValue(id, "bool"));
        }

        public Color GetColor(int id)
        {
            return Color.ParseColor(GetValue(id, "color"));
        }

        public string GetString(int id)
        {
            return GetValue(id, "string");
        }

        public Drawable GetDrawable(int id)
        {
            GetName(id);
            return new Drawable();
        }

        public ColorStateList GetColorStateList(int id)
        {
            GetName(id);
            return new ColorStateList();
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}
