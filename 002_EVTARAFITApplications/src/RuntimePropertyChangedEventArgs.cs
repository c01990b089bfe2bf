/*
 * Event data for one property change: the property's type, its name, and its old and new values,
 * all set once in the constructor and read-only to callers.
 */
using System;

namespace EVTARA.FIT.Applications
{
    public class RuntimePropertyChangedEventArgs : EventArgs
    {
        public RuntimePropertyChangedEventArgs(Type type, string name, object oldVal, object newVal)
        {
            PropertyType = type;
            PropertyName = name;
            OldValue = oldVal;
            NewValue = newVal;
        }

        public Type PropertyType { get; private set; }
        public string PropertyName { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }
}
