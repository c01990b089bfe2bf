using System.ComponentModel;
namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// A generic class to describe how a property is changed.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class PropertyChangedEventArgs<T> : PropertyChangedEventArgs
    {
        /// <summary>
        /// Both old value and new value need to provide.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        public PropertyChangedEventArgs(string propertyName, T oldValue, T newValue)
            : base(propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>
        /// The value before changing.
        /// </summary>
        public T OldValue { get; private set; }
        /// <summary>
        /// The value after changing.
        /// </summary>
        public T NewValue { get; private set; }
    }
}
