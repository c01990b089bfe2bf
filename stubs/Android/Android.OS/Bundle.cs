// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
    /// <summary>Named values.</summary>
    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public bool ContainsKey(string key)
        {
            return _values.ContainsKey(key);
        }

        internal void Put(string key, object value)
        {
            _values[key] = value;
        }

        private T Get<T>(string key)
        {
            object value;
            // A value of another type throws InvalidCastException here, where Android's getters
            // return the default value.
            return _values.TryGetValue(key, out value) ? (T)value : default(T);
        }

        public void PutInt(string key, int value) { Put(key, value); }

        public int GetInt(string key) { return Get<int>(key); }

        public string GetString(string key) { return Get<string>(key); }

        public override string ToString()
        {
            return "Bundle[{" + string.Join(", ", _values.Select(kv => kv.Key + "=" + Format(kv.Value))) + "}]";
        }

        private static string Format(object value)
        {
            var list = value as System.Collections.IEnumerable;
            return list == null || value is string ? "" + value : "[" + string.Join(", ", list.Cast<object>()) + "]";
        }
    }
}
