/*
 * Computes a value with EvaluateFunction and writes it to one or more target properties, and runs
 * again whenever a trigger reports a change. Targets are PropertyAccessor<T> instances kept in
 * _propertyAccessors. Triggers are PropertyChangeNotifier objects whose PropertyChanged event
 * calls trigger_PropertyChanged. Target and PropertyName can each be set once, and whichever is
 * set second builds the accessor for the pair.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Data;

namespace EVTARA.FIT.Applications
{
    public class PropertyEvaluator<T> : IDisposable
    {
        /// <summary>
        /// _propertyAccessor is the accessor built from Target and PropertyName. _propertyAccessors
        /// holds it together with any added by AddTarget, and every evaluation writes to all of
        /// them.
        /// </summary>
        private PropertyAccessor<T> _propertyAccessor;
        private List<PropertyAccessor<T>> _propertyAccessors;
        private List<PropertyChangeNotifier> _triggers;
        private object _target;
        private string _propertyName;

        public PropertyEvaluator() : this(null, null)
        {
        }

        public PropertyEvaluator(Func<T> evaluationFunction) : this(null, null)
        {
            EvaluateFunction = evaluationFunction;
        }

        public PropertyEvaluator(object target, string propertyName)
        {
            _propertyAccessors = new List<PropertyAccessor<T>>();
            if (target != null && propertyName != null)
            {
                // This path uses the default TwoWay mode, unlike the setters and AddTarget, so
                // nothing is written to the target when the accessor is created.
                _propertyAccessor = new PropertyAccessor<T>(target, propertyName);
                _propertyAccessors.Add(_propertyAccessor);
            }
            _target = target;
            _propertyName = propertyName;
        }

        public object Target
        {
            get { return _target; }
            set
            {
                if (_target != null)
                {
                    throw new InvalidOperationException(
                        "Cannot change the Target property becuase it has already been set.");
                }
                _target = value;
                if (_propertyName != null)
                {
                    // OneWayToSource with no initial value writes default(T) into the target at
                    // once, before any evaluation.
                    _propertyAccessor = new PropertyAccessor<T>(_target, _propertyName, BindingMode.OneWayToSource);
                    _propertyAccessors.Add(_propertyAccessor);
                }
            }
        }

        public string PropertyName
        {
            get
            {
                return _propertyName;
            }
            set
            {
                if (_propertyName != null)
                {
                    throw new InvalidOperationException(
                        "Cannot change the PropetyName property because it has already been set.");
                }
                _propertyName = value;
                if (_target != null)
                {
                    _propertyAccessor = new PropertyAccessor<T>(_target, _propertyName, BindingMode.OneWayToSource);
                    _propertyAccessors.Add(_propertyAccessor);
                }
            }
        }

        public Func<T> EvaluateFunction { get; set; }

        public void AddPropertyTrigger(object source, string propertyPath)
        {
            AddPropertyTrigger(new PropertyChangeNotifier(source, propertyPath));
        }

        public void AddPropertyTrigger(PropertyChangeNotifier trigger)
        {
            if (_triggers == null)
            {
                _triggers = new List<PropertyChangeNotifier>();
            }
            trigger.PropertyChanged += trigger_PropertyChanged;
            _triggers.Add(trigger);
        }

        void trigger_PropertyChanged(string propertyPath, object value)
        {
            // The trigger's path and value are ignored. The function runs once and its result is
            // written to every target in list order. If there is no function or no target, nothing
            // runs.
            if (EvaluateFunction != null && _propertyAccessors.Count > 0)
            {
                T val = EvaluateFunction();
                foreach (PropertyAccessor<T> propAccessor in _propertyAccessors)
                {
                    propAccessor.Value = val;
                }
            }
        }

        public void Evaluate()
        {
            // Runs the same evaluation as a trigger, on demand.
            if (EvaluateFunction != null && _propertyAccessors.Count > 0)
            {
                T val = EvaluateFunction();
                foreach (PropertyAccessor<T> propAccessor in _propertyAccessors)
                {
                    propAccessor.Value = val;
                }
            }
        }

        public void AddTarget(object target, string propertyName)
        {
            // When neither is set, Target is assigned first and builds nothing while PropertyName
            // is null; the PropertyName setter then builds the accessor. If only one of the two is
            // set, this branch is skipped and an extra accessor is added without filling in the
            // missing one.
            if (_target == null && _propertyName == null)
            {
                Target = target;
                PropertyName = propertyName;
            }
            else
            {
                _propertyAccessors.Add(new PropertyAccessor<T>(target, propertyName, BindingMode.OneWayToSource));
            }
        }

        public void AddTarget(object target)
        {
            // Reuses the shared property name, so each added object must expose a member with that
            // same name.
            if (_propertyName == null)
            {
                throw new InvalidOperationException("The PropertyName cannot be null.");
            }
            _propertyAccessors.Add(new PropertyAccessor<T>(target, _propertyName, BindingMode.OneWayToSource));
        }

        /// <summary>
        /// Triggers are unhooked before disposal, so later notifications no longer start an
        /// evaluation.
        /// </summary>
        public void Dispose()
        {
            if (_triggers != null)
            {
                foreach (PropertyChangeNotifier trigger in _triggers)
                {
                    trigger.PropertyChanged -= trigger_PropertyChanged;
                    DisposeIfDisposable(trigger);
                }
                _triggers.Clear();
            }
            foreach (PropertyAccessor<T> propAccessor in _propertyAccessors)
            {
                DisposeIfDisposable(propAccessor);
            }
            // With the list empty, Evaluate and triggers write nowhere afterwards.
            _propertyAccessor = null;
            _propertyAccessors.Clear();
        }

        /// <summary>
        /// Disposes the item only if it implements IDisposable; other items are left alone.
        /// </summary>
        private static void DisposeIfDisposable(object item)
        {
            IDisposable disposable = item as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
    }
}
