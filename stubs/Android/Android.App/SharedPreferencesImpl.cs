// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;

namespace Android.App
{
    /// <summary>Preferences kept in memory and written to their XML file (Android's format) on Commit; a null string removes its key.</summary>
    internal sealed class SharedPreferencesImpl : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
    {
        private static readonly Dictionary<string, SharedPreferencesImpl> _open = new Dictionary<string, SharedPreferencesImpl>();

        private readonly string _path;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private SharedPreferencesImpl(string path)
        {
            _path = path;
            if (!File.Exists(path))
                return;
            foreach (var e in XDocument.Load(path).Root.Elements())
            {
                var name = (string)e.Attribute("name");
                switch (e.Name.LocalName)
                {
                    case "boolean": _values[name] = (bool)e.Attribute("value"); break;
                    case "int": _values[name] = (int)e.Attribute("value"); break;
                    // Any other element, such as long, float or set, is kept as its text, unlike
                    // Android, which reads each as its own type.
                    default: _values[name] = e.Value; break;
                }
            }
        }

        public static SharedPreferencesImpl Open(string path)
        {
            lock (_open)
            {
                SharedPreferencesImpl prefs;
                if (!_open.TryGetValue(path, out prefs))
                    _open[path] = prefs = new SharedPreferencesImpl(path);
                return prefs;
            }
        }

        public IDictionary<string, object> All
        {
            get { lock (_values) return new Dictionary<string, object>(_values); }
        }

        private T Get<T>(string key, T defValue)
        {
            lock (_values)
            {
                object value;
                return _values.TryGetValue(key, out value) ? (T)value : defValue;
            }
        }

        public bool GetBoolean(string key, bool defValue) { return Get(key, defValue); }

        public int GetInt(string key, int defValue) { return Get(key, defValue); }

        public string GetString(string key, string defValue) { return Get(key, defValue); }

        /// <summary>
        /// This returns the preferences object itself, so each Put changes what the getters return
        /// at once, unlike Android, where edits wait in a separate editor until Commit or Apply.
        /// </summary>
        public ISharedPreferencesEditor Edit() { return this; }

        private ISharedPreferencesEditor Put(string key, object value)
        {
            lock (_values)
            {
                if (value == null)
                    _values.Remove(key);
                else
                    _values[key] = value;
            }
            return this;
        }

        public ISharedPreferencesEditor PutBoolean(string key, bool value) { return Put(key, value); }

        public ISharedPreferencesEditor PutInt(string key, int value) { return Put(key, value); }

        public ISharedPreferencesEditor PutString(string key, string value) { return Put(key, value); }

        public bool Commit()
        {
            lock (_values)
            {
                var map = new XElement("map", _values.Select(kv =>
                    kv.Value is string
                        ? new XElement("string", new XAttribute("name", kv.Key), kv.Value)
                        : new XElement(kv.Value is bool ? "boolean" : "int", new XAttribute("name", kv.Key),
                            new XAttribute("value", Convert.ToString(kv.Value, CultureInfo.InvariantCulture).ToLowerInvariant()))));
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                new XDocument(map).Save(_path);
            }
            return true;
        }
    }
}
