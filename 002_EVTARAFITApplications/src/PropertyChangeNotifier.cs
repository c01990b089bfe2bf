/*
 * Watches one property path on a source object, plus any extra paths added later on the same
 * source, and raises a single PropertyChanged event with the path and the new value for any of
 * them. Each added path gets its own child notifier, whose event is forwarded. Dispose tears down
 * the children first and then its own accessor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace EVTARA.FIT.Applications
{
    public class PropertyChangeNotifier : IDisposable
    {
        public event Action<string, object> PropertyChanged;

        private List<PropertyChangeNotifier> _children;
        private PropertyAccessor<object> _propAccessor;

        public PropertyChangeNotifier(object source) : this(source, null)
        {
        }

        public PropertyChangeNotifier(object source, string propertyPath)
        {
            _children = new List<PropertyChangeNotifier>();
            Source = source;
            PropertyPath = propertyPath;
            _propAccessor = new PropertyAccessor<object>(source, propertyPath, BindingMode.OneWay);
            _propAccessor.ValueChanged += delegate(object o)
                         {
                             if (PropertyChanged != null)
                             {
                                 // For the root path, PropertyPath is passed as the first
                                 // argument, so listeners can tell which path changed.
                                 PropertyChanged(PropertyPath, o);
                             }
                         };
        }

        public string PropertyPath { get; private set; }
        public object Source { get; private set; }

        public void AddPropertyPath(string propertyPath)
        {
            var child = new PropertyChangeNotifier(Source, propertyPath);
            child.PropertyChanged += 
                delegate(string s, object o)
                    {
                        if (PropertyChanged != null)
                        {
                            // The child's own path is forwarded, not this notifier's PropertyPath.
                            PropertyChanged(s, o);
                        }
                    };
            _children.Add(child);
        }

        public void Dispose()
        {
            foreach (var child in _children)
            {
                child.Dispose();
            }
            _children.Clear();
            _propAccessor.Dispose();
            // Clearing the list keeps a second Dispose from disposing the same children again.
            Source = null;
        }
    }
}
