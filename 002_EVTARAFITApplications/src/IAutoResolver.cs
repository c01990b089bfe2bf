using System;
using System.Collections.Generic;


namespace EVTARA.FIT.Applications
{
    public enum AutoResolverLifetimeType
    {
        /// <summary>
        /// No lifetime management
        /// </summary>
        None,

        /// <summary>
        /// Container including the autoresolver manages the lifetime of the resolved object
        /// </summary>
        ContainterControlled,

        /// <summary>
        /// The consuming class manages the lifetime of the resolved object
        /// </summary>
        ExternallyControlled
    }

    public interface IAutoResolver
    {
        /// <summary>
        /// Property to retrieve the name of the instance of Autoresolver.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Register the parced type and corresponding to type(s) returned will be an implementation of this type
        /// </summary>
        /// <param name="fromType">Type corresponding to type of the interface</param>
        /// <param name="toType">Type corresponding to an implementation of the interface</param>
        /// <param name="lifetimeType">Life time type of the automatically resolved type</param>
        void Register(Type fromType, Type toType, AutoResolverLifetimeType lifetimeType);

        /// <summary>
        /// Dictionary of all registrations where the key is the interface and the value is a list of implmentations of that interface
        /// </summary>
        IDictionary<Type, ICollection<Type>> Registrations { get; }

        /// <summary>
        /// Method to retrieve an enumerable list of automatically resolved objects.
        /// </summary>
        /// <param name="fromType">Type to use to seach for registrations</param>
        /// <returns>Enumerable list of automatically resolved objects</returns>
        IEnumerable<object> ResolveFor(Type fromType);

        /// <summary>
        /// Method to retrieve an enumerable list of automatically resolved objects.
        /// </summary>
        /// <param name="obj">Object to use to seach for registrations</param>
        /// <returns>Enumerable list of automatically resolved objects</returns>
        IEnumerable<object> ResolveFor(object obj);

        /// <summary>
        /// Method to retrieve an enumerable list of automatically resolved objects on a basic thread pool.
        /// The provided callback will be called when the objects have finished loading in the context of the
        /// background thread.
        /// </summary>
        void ResolveForCallback(object obj, Action<IEnumerable<object>> callback);

        /// <summary>
        /// Method to zero out the cache of resolved instances.
        /// </summary>
        void ClearResolvedInstances();

        /// <summary>
        /// Quick property to determine if a BootStrapper has globally disabled AutoResolver
        /// instances from resolving.
        /// </summary>
        bool EnableAutoResolve { get; }
    }
}
