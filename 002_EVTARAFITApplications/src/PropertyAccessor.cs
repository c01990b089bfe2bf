/*
 * Reads and writes the value at the end of a dotted property path and reports when that value
 * changes. Each PropertyAccessor is one link that handles a single segment: it subscribes to
 * PropertyChanged on its own source, caches the segment's value and passes that value on as the
 * source of the next link. A change anywhere therefore cascades down the chain, and the last link
 * raises ValueChanged on the head link. Reads return the last link's cache, and writes go by
 * reflection to the last link's source.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Applications
{
    public class PropertyAccessor : IDisposable
    {
        public event Action<object> ValueChanged;

        protected PropertyAccessor()
        {
        }

        /// <summary>
        /// Builds one inner link. prevLink lets the last link find the head when it raises
        /// ValueChanged, and it marks this as a non-head link whose flags are restored when its
        /// source type changes.
        /// </summary>
        protected PropertyAccessor(object source, string propertyName, PropertyAccessor prevLink)
        {
            _canGetValue = _canSetValue = true;
            _propertyName = propertyName;
            _propertyPath = propertyName;
            _prevLink = prevLink;
            Source = source;
        }

        private ILogger Logger = LoggingService.GetLogger(typeof(PropertyAccessor));

        public object Source
        {
            get { return _source; }
            protected set
            {
                // This is reference comparison, so assigning the same object again does nothing:
                // no re-subscription and no re-read.
                if (_source != value)
                {
                    Type oldSourceType = null;
                    if (_source != null)
                    {
                        oldSourceType = _source.GetType();
                    }

                    // Unsubscribes from the old source before replacing it, so a detached source
                    // no longer refreshes this link.
                    if (_source != null && _source is INotifyPropertyChanged)
                    {
                        ((INotifyPropertyChanged)_source).PropertyChanged -= source_PropertyChanged;
                    }

                    _source = value;

                    if (_source != null && _source is INotifyPropertyChanged)
                    {
                        ((INotifyPropertyChanged)_source).PropertyChanged += source_PropertyChanged;
                    }

                    // The cached PropertyInfo or FieldInfo belongs to one type, so a new type, or
                    // null, forces a fresh lookup. Only non-head links get their get and set flags
                    // restored here. The head keeps any flags cleared by a failed lookup or by a
                    // read-only property.
                    if (_source == null || _source.GetType() != oldSourceType)
                    {
                        _propertyInfo = null;
                        _valueField = null;
                        if (_prevLink != null)
                        {
                            _canGetValue = _canSetValue = true;
                        }
                    }

                    // Re-reads even when the type is unchanged, because a different instance can
                    // hold a different value. The result is pushed down the chain or raised as
                    // ValueChanged.
                    UpdateCachedValue();
                }
            }
        }

        public string PropertyPath
        {
            get { return _propertyPath; }
        }

        /// <summary>
        /// Delegates to the last link and returns its cached value without reading the source
        /// again. The value is null until the chain resolves.
        /// </summary>
        protected object GetValue()
        {
            if (_nextLink != null)
            {
                return _nextLink.GetValue();
            }
            return _cachedValue;
        }

        /// <summary>
        /// Writes only the last segment. The cache refreshes only when that source raises
        /// PropertyChanged for the segment, because SetValueOnSource does not call
        /// UpdateCachedValue.
        /// </summary>
        protected void SetValue(object value)
        {
            if (_nextLink != null)
            {
                _nextLink.SetValue(value);
            }
            else
            {
                SetValueOnSource(value);
            }
        }

        public bool CanGetValue
        {
            get { return _canGetValue; }
        }

        public bool CanSetValue
        {
            get { return _canSetValue; }
        }

        /// <summary>
        /// Returns null when there is no source or when lookup has already failed. This null looks
        /// the same as a property that holds null.
        /// </summary>
        private object GetValueFromSource()
        {
            if (_source == null || !_canGetValue)
            {
                return null;
            }

            object retVals = null;

            // Lookup runs once per source type: first a public property on the runtime type, then
            // the first interface that declares one, then a public instance field. If nothing
            // matches, a warning is logged and both reads and writes are disabled for this link.
            if (_propertyInfo == null && _valueField == null)
            {
                _propertyInfo = _source.GetType().GetProperty(_propertyName);
                if (_propertyInfo == null)
                {
                    // perhaps this is a dynamic proxy, so search the implemented interfaces for the property
                    foreach (Type interfaceType in _source.GetType().GetInterfaces())
                    {     
                        _propertyInfo = interfaceType.GetProperty(_propertyName);
                        if (_propertyInfo != null)
                        {
                            break;
                        }
                    }
                }
                if (_propertyInfo == null)
                {
                    _valueField = _source.GetType().GetField(_propertyName,
                                                                   BindingFlags.Public | BindingFlags.Instance);
                }
                if (_propertyInfo == null && _valueField == null)
                {
                    Logger.Warn("Cannot find property or field \"{0}\" on type \"{1}\"", _propertyName,
                                _source.GetType().Name);
                    _canSetValue = _canGetValue = false;
                }
            }
            // Exceptions thrown by the getter are logged and swallowed, and the result is null.
            try
            {
                if (_propertyInfo != null)
                {
                    retVals = _propertyInfo.GetValue(_source, null);
                }
                else if (_valueField != null)
                {
                    retVals = _valueField.GetValue(_source);
                }
            }
            catch (Exception exx)
            {
                Logger.Error(string.Format("Caught exception getting property or field value \"{0}\" on type \"{1}\"",
                                              _propertyName, _source.GetType().Name), exx);
            }

            return retVals;
        }

        private void SetValueOnSource(object value)
        {
            if (_source == null || !_canSetValue)
            {
                return;
            }

            // Uses the same lookup order as GetValueFromSource. In addition, a property found
            // without a setter turns off writes.
            if (_propertyInfo == null && _valueField == null)
            {
                _propertyInfo = _source.GetType().GetProperty(_propertyName);
                if (_propertyInfo == null)
                {
                    // perhaps this is a dynamic proxy, so search the implemented interfaces for the property
                    foreach (Type interfaceType in _source.GetType().GetInterfaces())
                    {
                        _propertyInfo = interfaceType.GetProperty(_propertyName);
                        if (_propertyInfo != null)
                        {
                            break;
                        }
                    }
                }
                if (_propertyInfo == null)
                {
                    _valueField = _source.GetType().GetField(_propertyName,
                                                                   BindingFlags.Public | BindingFlags.Instance);
                }
                if (_propertyInfo == null && _valueField == null)
                {
                    Logger.Warn("Cannot find property or field \"{0}\" on type \"{1}\"", _propertyName,
                                _source.GetType().Name);
                    _canSetValue = _canGetValue = false;                   
                }
                // A read-only property stays cached for reads; only writes are turned off.
                if (_propertyInfo != null && !_propertyInfo.CanWrite)
                {
                    Logger.Warn("Cannot set property \"{0}\" on type \"{1}\" because it is read-only", _propertyName, _source.GetType().Name);
                    _canSetValue = false;                  
                }
            }
            // Setter failures, such as a value of the wrong type, are logged and swallowed.
            try
            {
                if (_propertyInfo != null && _propertyInfo.CanWrite)
                {
                    _propertyInfo.SetValue(_source, value, null);
                }
                else if (_valueField != null)
                {
                    _valueField.SetValue(_source, value);
                }
            }
            catch(Exception ex)
            {
                Logger.Error(string.Format("Caught exception setting value \"{0}\" to property or field value \"{1}\" on type \"{2}\"",
                                              value ?? "<null>", _propertyName, _source.GetType().Name), ex);
            }
        }

        private void source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only notifications that name this link's own segment refresh it. Other notifications
            // from the same source are ignored.
            if (e.PropertyName == _propertyName)
            {
                UpdateCachedValue();
            }
        }

        private void UpdateCachedValue()
        {
            object newValue = GetValueFromSource();

            // An unchanged value stops the cascade here, so nothing runs further down the chain
            // and no event is raised.
            if (!SpecificEqualityComparer.Instance.Equals(_cachedValue, newValue))
            {
                _cachedValue = newValue;

                if (_nextLink != null)
                {
                    // Assigning the next link's Source rewires its subscription and recurses. For
                    // example, replacing Customer in Customer.Address.City refreshes Address and
                    // then City.
                    _nextLink.Source = _cachedValue;
                }
                else
                {
                    // Only the last link reaches this branch. It walks prevLink back to the head,
                    // because subscribers attach to the head's ValueChanged.
                    var link = this;
                    while (link._prevLink != null)
                    {
                        link = link._prevLink;
                    }
                    link.RaiseValueChanged(newValue);
                }
            }
        }

        private void RaiseValueChanged(object newValue)
        {
            if (ValueChanged != null)
            {
                ValueChanged(newValue);
            }
        }

        /// <summary>
        /// The first call names this link's segment, and later calls create or extend the chain. A
        /// new link takes the current cache as its source; that cache is null when the typed
        /// constructor calls this before Source is set.
        /// </summary>
        protected void AppendToPropertyPath(string propertyName)
        {
            if (_propertyName == null)
            {
                _propertyName = propertyName;
            }
            else if (_nextLink == null)
            {
                _nextLink = new PropertyAccessor(_cachedValue, propertyName, this);
            }
            else
            {
                _nextLink.AppendToPropertyPath(propertyName);
            }
        }

        public void Dispose()
        {
            // Handlers are cleared first, so the null values that cascade from Source = null reach
            // no subscriber.
            ValueChanged = null;
            // Setting Source to null also unsubscribes this link from its source's
            // PropertyChanged.
            Source = null;
            if (_nextLink != null)
            {
                _nextLink.Dispose();
            }
            _nextLink = null;
            _prevLink = null;
        }

        /// <summary>
        /// _propertyName holds this link's single segment. _propertyPath holds the full dotted path
        /// on the head of a typed accessor, but only the segment on inner links.
        /// </summary>
        protected string _propertyName;
        protected string _propertyPath;

        protected object _source;
        protected object _cachedValue;

        protected PropertyAccessor _nextLink;
        protected PropertyAccessor _prevLink;

        /// <summary>
        /// Lookup cache for the current source type. After a lookup, at most one of these is set.
        /// </summary>
        protected PropertyInfo _propertyInfo;
        protected FieldInfo _valueField;

        protected bool _canGetValue;
        protected bool _canSetValue;
    }
}
