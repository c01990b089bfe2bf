/*
 * Wraps the untyped accessor chain with a typed Value and a binding mode. The constructor splits a
 * dotted path such as "Customer.Address.City" into three links before it assigns the source, so
 * that single assignment resolves the whole chain. For OneWayToSource it then writes the initial
 * value through the chain.
 */
using System.Windows.Data;

namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// A type safe version of PropertyAccessor.  This class provides references to getter and setter binding objects 
    /// similar to SilverLights Binding Expression.
    /// </summary>
    public class PropertyAccessor<T> : PropertyAccessor
    {
        public PropertyAccessor(object source, string propertyPath) : this(source, propertyPath, BindingMode.TwoWay, default(T))
        {
        }

        public PropertyAccessor(object source, string propertyPath, BindingMode bindingMode) : this(source, propertyPath, bindingMode, default(T))
        {
        }

        public PropertyAccessor(object source, string propertyPath, BindingMode bindingMode, T initialValue)
        {
            _canGetValue = true;
            // Only TwoWay and OneWayToSource allow writes. This flag decides only for a
            // one-segment path, because longer paths write through the last link, which has its
            // own flag.
            _canSetValue = bindingMode == BindingMode.TwoWay || bindingMode == BindingMode.OneWayToSource;
            _propertyPath = propertyPath;

            foreach (string property in propertyPath.Split('.'))
            {
                AppendToPropertyPath(property);
            }

            Source = source;

            if (bindingMode == BindingMode.OneWayToSource)
            {
                Value = initialValue;
            }
        }

        public T Value
        {
            // A null from an unresolved chain gives default(T). A non-null value of another type
            // makes the cast throw InvalidCastException.
            get { object value = GetValue(); return value == null ? default(T) : (T) value; }
            set { SetValue(value); }
        }
    }
}
