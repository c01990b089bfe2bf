/*
 * Holds one value and, when an assignment actually changes it under the configured comparer, logs
 * the change, calls the owner's handler with the property name, and then raises PropertyChanged
 * for "Value". SetValueWithoutNotify and NotifyChange split this into two steps. The first stores
 * the value and marks a change as pending; the second fires the handler and the event once,
 * however many silent sets came before it. PropertyChanged is implemented explicitly, so
 * subscribers must attach through INotifyPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// A simple container class that notifies its owner when its value is modified.
    /// </summary>
    /// <typeparam name="T">The type of the value contained by this object</typeparam>
    public class ObservableProperty<T> : INotifyPropertyChanged
    {
        /// <summary>
        /// This is the prefix for trace lines. An owner of type Foo gives "Foo.", so a trace reads
        /// "Foo.Name". With no owner it stays null and the trace shows the name alone.
        /// </summary>
        protected string _ownerTypeName;
        protected string _name;
        protected T _value;

        protected Action<string> _changeHandler;
        protected IEqualityComparer<T> _comparer;
        protected PropertyEvaluator<T> _propertyEvaluator;
        protected ILogger Logger;

        /// <summary>
        /// Set by SetValueWithoutNotify and cleared by NotifyChange.
        /// </summary>
        private bool _changeNotificationPending;
        private PropertyChangedEventHandler _propertyChangedEventHandler;

        public ObservableProperty(object owner, string name, Action<string> changeHandler, ILogger logger = null)
            : this(owner, name, changeHandler, null, logger)
        {
        }

        public ObservableProperty(object owner, string name, Action<string> changeHandler, ILogger logger, T initialValue)
            : this(owner, name, changeHandler, null, logger)
        {
            // The initial value is stored directly, so neither the handler nor the event fires for
            // it.
            _value = initialValue;
        }

        public ObservableProperty(object owner, string name, Action<string> changeHandler,
                                  IEqualityComparer<T> valueComparer, ILogger logger)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (changeHandler == null)
            {
                throw new ArgumentNullException("changeHandler");
            }
            if (owner != null)
            {
                _ownerTypeName = owner.GetType().Name.Replace("+", ".") + ".";
            }
            _name = name;
            _value = default(T);
            _changeHandler = changeHandler;
            // With no comparer, EqualityComparer<T>.Default decides what counts as a change.
            _comparer = valueComparer ?? EqualityComparer<T>.Default;
            if (logger == null)
            {
                Logger = new NullLogger();
            }
            else
            {
                Logger = logger;
            }            
        }

        public virtual T Value
        {
            get { return _value; }
            set
            {
                // An assignment equal to the current value does nothing, with no log, handler or
                // event.
                if (!_comparer.Equals(_value, value))
                {
                    Logger.Trace("{0}{1} Changed value from \"{2}\" to \"{3}\"",
                                 _ownerTypeName, _name,
                                 _value != null ? _value.ToString() : "null",
                                 value != null ? value.ToString() : "null");
                    var oldValue = _value;
                    _value = value;

                    // The owner's handler runs before the PropertyChanged subscribers. Both see
                    // the new value already stored.
                    _changeHandler(_name);

                    if (_propertyChangedEventHandler != null)
                    {
                        // These event args carry the captured old value together with the new one.
                        _propertyChangedEventHandler(this, new PropertyChangedEventArgs<T>("Value", oldValue, _value));
                    }
                }
            }
        }

        /// <summary>
        /// Sets the value without automatically calling the change notification handler.  The change notification handler
        /// can be called at a later time by calling NotifyChange().
        /// </summary>
        /// <param name="value">New value to set</param>
        public void SetValueWithoutNotify(T value)
        {
            if (!_comparer.Equals(_value, value))
            {
                Logger.Trace("{0}{1} Changed value from \"{2}\" to \"{3}\"",
                    _ownerTypeName, _name,
                    _value != null ? _value.ToString() : "null",
                    value != null ? value.ToString() : "null");
                _value = value;
                // The flag stays true even if later silent sets return to the original value. For
                // example, 1 set to 2 and then back to 1 still notifies.
                _changeNotificationPending = true;
            }
        }

        /// <summary>
        /// Manually causes the associated change handler to be called.  This can be used in conjunction with
        /// SetValueWithoutNotify to temporarily stop change notifications.
        /// </summary>
        public void NotifyChange()
        {
            if (_changeNotificationPending)
            {
                _changeHandler(_name);
                if (_propertyChangedEventHandler != null)
                {
                    // Unlike the Value setter, this event carries no old value, because a silent
                    // set does not keep one.
                    _propertyChangedEventHandler(this, new PropertyChangedEventArgs("Value"));
                }
            }
            // The flag is cleared on every call, so a second NotifyChange without an intervening
            // change does nothing.
            _changeNotificationPending = false;
        }

        public void SetPropertyEvaluator(PropertyEvaluator<T> propertyEvaluator)
        {
            _propertyEvaluator = propertyEvaluator;
            // The argument must not be null. The evaluator is pointed at this object's "Value"
            // property.
            _propertyEvaluator.Target = this;
            _propertyEvaluator.PropertyName = "Value";
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChangedEventHandler += value; }
            remove { _propertyChangedEventHandler -= value; }
        }
    }
}
