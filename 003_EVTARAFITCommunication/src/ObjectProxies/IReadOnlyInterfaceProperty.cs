using System.ComponentModel;

namespace EVTARA.FIT.Communication.ObjectProxies
{
    /// <summary>
    /// Provides an interface for an interface 'property' that can only be read and 
    /// does not require parameter to function.
    /// </summary>
    /// <typeparam name="T">
    /// The type of data represented by the property.
    /// </typeparam>
    public interface IReadOnlyInterfaceProperty<T> : IReceivedMessageHandler, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the local value of the property.  
        /// Will be the default value of the type if it has not been initialized.
        /// </summary>
        T Value { get; }

        /// <summary>
        /// Issues a request for the current value of the property.
        /// </summary>
        void RequestValue();

        /// <summary>
        /// Updates the property's value and returns it.  Blocks until the value is returned 
        /// or the timeout is reached.
        /// </summary>
        /// <param name="value">Result is placed in this output argument.</param>
        /// <param name="timeout">Timeout in milliseconds.  Defaults to -1.</param>
        /// <returns>True if the value was actually updated. Can still return true with a -1 timeout</returns>
        bool GetValue(out T value, int timeout = -1);

        /// <summary>
        /// Gets whether the value of the property has been initialized.
        /// </summary>
        bool ValueInitialized { get; }
    }
}
