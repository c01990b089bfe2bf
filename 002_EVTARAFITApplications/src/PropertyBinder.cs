/*
 * Keeps a property on one object in step with a property on another, in one direction or both. For
 * each direction, a one-way PropertyAccessor watches the source path and a OneWayToSource accessor
 * writes to the target path. The constructor first pushes the current source value, through the
 * optional conversion, into the target, and afterwards forwards each change. Writes can be routed
 * through a thread marshaller when it reports that invoke is required. The static Bind overloads
 * can register the binder with KeepAliveRefs under an owner, and Dispose releases whichever
 * accessors were created.
 */
using System;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.DotNetCommons.Threading;
using System.Windows.Data;

namespace EVTARA.FIT.Applications
{
    public class PropertyBinder : IDisposable
    {
        /// <summary>
        /// Only the getter and setter pairs for the chosen mode are created; the others stay null.
        /// </summary>
        private PropertyAccessor<object> _leftGetter;
        private PropertyAccessor<object> _leftSetter;
        private PropertyAccessor<object> _rightGetter;
        private PropertyAccessor<object> _rightSetter;

        private Func<object, object> _leftToRightConversion;
        private Func<object, object> _rightToLeftConversion;

        public PropertyBinder(object left, string leftPath, object right, string rightPath, PropertyBinderMode mode) : this(left, leftPath, right, rightPath, mode, null, null)
        {
        }

        public PropertyBinder(object left, string leftPath, object right, string rightPath, PropertyBinderMode mode,
                              Func<object, object> leftToRightConversion, Func<object, object> rightToLeftConversion) : this(left, leftPath, right, rightPath, mode, leftToRightConversion, rightToLeftConversion, null, null)
        {
        }

        public PropertyBinder(object left, string leftPath, object right, string rightPath, PropertyBinderMode mode,
                              Func<object, object> leftToRightConversion, Func<object, object> rightToLeftConversion,
                              IThreadMarshaller setLeftThreadMarshaller, IThreadMarshaller setRightThreadMarshaller)
        {
            Left = left;
            Right = right;
            LeftPropertyPath = leftPath;
            RightPropertyPath = rightPath;
            Mode = mode;
            _leftToRightConversion = leftToRightConversion;
            _rightToLeftConversion = rightToLeftConversion;
            SetLeftThreadMarshaller = setLeftThreadMarshaller;
            SetRightThreadMarshaller = setRightThreadMarshaller;

            // The left-to-right pass runs first, so in Both mode the right-to-left pass reads the
            // right property after the left value has been pushed into it.
            if (mode == PropertyBinderMode.LeftToRight || mode == PropertyBinderMode.Both)
            {
                _leftGetter = new PropertyAccessor<object>(left, leftPath, BindingMode.OneWay);
                object value = _leftGetter.Value;
                if (leftToRightConversion != null)
                {
                    value = leftToRightConversion(value);
                }
                // The converted current left value is passed as the setter's initial value, so the
                // right side starts in step before any change arrives.
                _rightSetter = new PropertyAccessor<object>(right, rightPath, BindingMode.OneWayToSource, value);
                // The subscription comes after _rightSetter exists, because the handler writes
                // through it.
                _leftGetter.ValueChanged += OnLeftGetterValueChanged;
            }
            if (mode == PropertyBinderMode.RightToLeft || mode == PropertyBinderMode.Both)
            {
                _rightGetter = new PropertyAccessor<object>(right, rightPath, BindingMode.OneWay);
                object value = _rightGetter.Value;
                if (rightToLeftConversion != null)
                {
                    value = rightToLeftConversion(value);
                }
                _leftSetter = new PropertyAccessor<object>(left, leftPath, BindingMode.OneWayToSource, value);
                _rightGetter.ValueChanged += OnRightGetterValueChanged;
            }
        }
    
        /// <summary>
        /// The converter runs on the thread that raised the change, and the write may then be
        /// marshalled. With a converter o =&gt; o.ToString(), a left value of 5 reaches the right
        /// side as "5".
        /// </summary>
        private void OnLeftGetterValueChanged(object value)
        {
            if (_leftToRightConversion != null)
            {
                value = _leftToRightConversion(value);
            }
            // With no marshaller, or one that reports no invoke is needed, the write happens
            // inline on the calling thread.
            if (SetRightThreadMarshaller != null && SetRightThreadMarshaller.IsInvokeRequired())
            {
                // The lambda captures the already-converted value, so the marshalled write uses
                // what the converter produced.
                SetRightThreadMarshaller.Invoke(new Action(() => _rightSetter.Value = value));
            }
            else
            {
                _rightSetter.Value = value;
            }
        }

        private void OnRightGetterValueChanged(object value)
        {
            if (_rightToLeftConversion != null)
            {
                value = _rightToLeftConversion(value);
            }
            if (SetLeftThreadMarshaller != null && SetLeftThreadMarshaller.IsInvokeRequired())
            {
                SetLeftThreadMarshaller.Invoke(new Action(() => _leftSetter.Value = value));
            }
            else
            {
                _leftSetter.Value = value;
            }
        }

        public object Left { get; private set; }
        public object Right { get; private set; }
        public string LeftPropertyPath { get; private set; }
        public string RightPropertyPath { get; private set; }
        /// <summary>
        /// These marshallers are read at every change, so replacing one after construction affects
        /// the next forwarded value.
        /// </summary>
        public IThreadMarshaller SetLeftThreadMarshaller { get; set; }
        public IThreadMarshaller SetRightThreadMarshaller { get; set; }
        public PropertyBinderMode Mode { get; private set; }

        public void Dispose()
        {
            // Each accessor is checked for null because a one-direction mode leaves the other pair
            // uncreated.
            if (_leftGetter != null)
            {
                _leftGetter.Dispose();
            }
            if (_leftSetter != null)
            {
                _leftSetter.Dispose();
            }
            if (_rightGetter != null)
            {
                _rightGetter.Dispose();
            }
            if (_rightSetter != null)
            {
                _rightSetter.Dispose();
            }
            Left = null;
            Right = null;
        }

        public static PropertyBinder Bind(object owner, object left, string leftPath, object right, string rightPath,
                                          PropertyBinderMode mode, Func<object, object> leftToRightConversion, Func<object, object> rightToLeftConversion)
        {
            var binder = new PropertyBinder(left, leftPath, right, rightPath, mode, leftToRightConversion,
                                            rightToLeftConversion);
            // A null owner skips KeepAliveRefs; the overloads without an owner pass null.
            if (owner != null)
            {
                KeepAliveRefs.Add(owner, binder);
            }
            return binder;
        }

        public static PropertyBinder Bind(object owner, object left, string leftPath, object right, string rightPath,
                                          PropertyBinderMode mode)
        {
            return Bind(owner, left, leftPath, right, rightPath, mode, null, null);
        }

        public static PropertyBinder Bind(object left, string leftPath, object right, string rightPath, PropertyBinderMode mode, Func<object, object> leftToRightConversion, Func<object, object> rightToLeftConversion)
        {
            return Bind(null, left, leftPath, right, rightPath, mode, leftToRightConversion, rightToLeftConversion);
        }

        public static PropertyBinder Bind(object left, string leftPath, object right, string rightPath, PropertyBinderMode mode)
        {
            return Bind(null, left, leftPath, right, rightPath, mode, null, null);
        }
    }
}
