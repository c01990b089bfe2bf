using System;

namespace EVTARA.FIT.Applications
{
    public interface IRuntimePropertyScope
    { 
        /// <summary>
        /// Returns a value of the specified property or throws an exception if
        /// the property is not defined.
        /// </summary>
        /// <typeparam name="T">Specifies the return value.</typeparam>
        /// <param name="propertyName">The property that to return a value.</param>
        /// <returns>The value assigned to the property name.</returns>
        T GetProperty<T>(string propertyName);

        /// <summary>
        /// Set the value of the indicated property, whether it has been declared or not.
        /// </summary>
        /// <typeparam name="T">Type of property to set</typeparam>
        /// <param name="value">Value of property</param>
        /// <param name="propertyName">Name of the property</param>
        void SetProperty<T>(T value, string propertyName);

        /// <summary>
        /// Clears the value of the indicated property.
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="propertyName">Name of the property.</param>
        void ClearProperty<T>(string propertyName);

        bool IsPropertySet<T>(string propertyName);

        /// <summary>
        /// Parent scope.
        /// </summary>
        IRuntimePropertyScope Parent { get; }

        /// <summary>
        /// Root scope.
        /// </summary>
        IRuntimePropertyScope Root { get; }

        /// <summary>
        /// Raised when a property value has changed in this scope.  Listen to the Root
        /// scope to hear all property changed events.
        /// </summary>
        event EventHandler<RuntimePropertyChangedEventArgs> PropertyChanged;
    }
}
