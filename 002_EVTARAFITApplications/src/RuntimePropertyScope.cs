using System;
using System.Collections.Generic;

namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// The application's root scope of runtime properties: values kept for the life of the process under their
    /// name and type (a property set as string is read as string). A property that was never set reads as the
    /// type's default.
    /// </summary>
    public class RuntimePropertyScope : IRuntimePropertyScope
    {
        private readonly Dictionary<KeyValuePair<Type, string>, object> _properties = new Dictionary<KeyValuePair<Type, string>, object>();

        public T GetProperty<T>(string propertyName)
        {
            object value;
            lock (_properties)
            {
                return _properties.TryGetValue(Key<T>(propertyName), out value) ? (T)value : default(T);
            }
        }

        public void SetProperty<T>(T value, string propertyName)
        {
            object oldValue;
            lock (_properties)
            {
                _properties.TryGetValue(Key<T>(propertyName), out oldValue);
                _properties[Key<T>(propertyName)] = value;
            }
            OnPropertyChanged(typeof(T), propertyName, oldValue, value);
        }

        public void ClearProperty<T>(string propertyName)
        {
            object oldValue;
            lock (_properties)
            {
                if (!_properties.TryGetValue(Key<T>(propertyName), out oldValue))
                {
                    return;
                }
                _properties.Remove(Key<T>(propertyName));
            }
            OnPropertyChanged(typeof(T), propertyName, oldValue, null);
        }

        public bool IsPropertySet<T>(string propertyName)
        {
            lock (_properties)
            {
                return _properties.ContainsKey(Key<T>(propertyName));
            }
        }

        /// <summary>
        /// This is the root scope: it has no parent.
        /// </summary>
        public IRuntimePropertyScope Parent
        {
            get { return null; }
        }

        public IRuntimePropertyScope Root
        {
            get { return this; }
        }

        public event EventHandler<RuntimePropertyChangedEventArgs> PropertyChanged;

        private static KeyValuePair<Type, string> Key<T>(string propertyName)
        {
            return new KeyValuePair<Type, string>(typeof(T), propertyName);
        }

        private void OnPropertyChanged(Type type, string propertyName, object oldValue, object newValue)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new RuntimePropertyChangedEventArgs(type, propertyName, oldValue, newValue));
            }
        }
    }
}
