using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Unity;
using Unity.Lifetime;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Applications.Unity;
using System.Reflection;
using EVTARA.FIT.DotNetCommons.Threading;
using ResolveEventArgs = EVTARA.FIT.Applications.Unity.ResolveEventArgs;

namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// AutoResolverDependencyAttribute marks the property of an auto-injected type
    /// that receives the instance the auto-injected type was resolved for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property,Inherited=true,AllowMultiple=false)]
    public sealed class AutoResolverDependencyAttribute : System.Attribute
    {
        public AutoResolverDependencyAttribute()
        {
        }
    }


    /// <summary>
    /// An instance of AutoResolver allows the developer to statically register two classes (From, To). The From is the type of class that's already constructed and
    /// the To is the type of class that's intended to be injected when the From has been construct.
    /// When From is constructed, AutoResolver will lookup all registered types to that the From is registered for.
    /// Then, if the setting "EnableAutoResolve" is enabled, it will inject an instance of the To that has also been registered with the From, into the From object.
    /// 
    /// NOTE:  The EnableAutoResolve is an argument of AutoResolver object, please refer to the following constructor:
    ///        public AutoResolver(IUnityContainer container, string name, bool enableAutoResolve)
    /// </summary>
    public class AutoResolver : IAutoResolver
    {
        /// <summary>
        /// The logger is shared by every AutoResolver. Only the first instance constructed sets it,
        /// using its own container, and later instances never read it again.
        /// </summary>
        private static bool         _TryInitLogger = true;
        private static ILogger      Logger;
        /// <summary>
        /// These are weak references, so tracking an injected object for ClearResolvedInstances
        /// does not by itself keep that object alive.
        /// </summary>
        private WeakReferenceCollection<object> _resolvedObjects;
        /// <summary>
        /// Keyed by from-type. The factory supplies an empty list the first time a from-type is
        /// registered.
        /// </summary>
        private AutoAddDictionary<Type, ICollection<Type>> _registrations;
        /// <summary>
        /// Keyed by to-type alone. If one to-type is registered under several from-types with
        /// different lifetimes, only the last lifetime is kept.
        /// </summary>
        private Dictionary<Type, AutoResolverLifetimeType> _lifetimeMap;
        private IUnityContainer _container;
        private int _containerIndex;
        private string _name;
        private AutoResolver _parent;
        private bool _enableAutoResolve;

        /// <summary>
        /// This is the constructor for AutoResolver that does not include a 'name' as its constructor argument.
        /// Auto resolving is enabled.
        /// </summary>
        /// <param name="container"></param>
        [InjectionConstructor]
        public AutoResolver(IUnityContainer container) : this(container, null, null, true) { }

        /// <summary>
        ///   This is the constructor for AutoResolver that does include the 'name' as its constructor argument.
        /// It also provides for the setting of the EnableAutoResolve setting to true/ false.
        /// </summary>
        /// <param name="container"></param>
        /// <param name="name"></param>
        /// <param name="enableAutoResolve"></param>
        public AutoResolver(IUnityContainer container, string name, bool enableAutoResolve) : this(container, name, null, enableAutoResolve) { }
        
        /// <summary>
        /// Only child resolvers are built with a parent. The public constructors always start a new
        /// chain with no parent.
        /// </summary>
        private AutoResolver(IUnityContainer container, string name, AutoResolver parent, bool enableAutoResolve)
        {
            _name = name;
            _container = container;
            _containerIndex = CATContainerExtension.GetContainerIndex(_container);
            _parent = parent;
            _registrations = new AutoAddDictionary<Type, ICollection<Type>>(() => new List<Type>());
            _lifetimeMap = new Dictionary<Type, AutoResolverLifetimeType>();
            _resolvedObjects = new WeakReferenceCollection<object>();
            _enableAutoResolve = enableAutoResolve;

            // register events
            CATContainerExtension.ChildContainerCreated += OnChildContainerCreated;
            // Both events are static, so every AutoResolver receives notifications for every
            // container. Each handler filters by its own container.
            CATContainerExtension.BuildUpCompleted += OnBuildUpCompleted;

            // If the first constructed resolver's container has no ILoggerFactory, every resolver
            // logs to NullLogger from then on.
            if (_TryInitLogger)
            {
                _TryInitLogger = false;
                var loggerFactory = _container.TryResolve<ILoggerFactory>();
                if(loggerFactory != null)
                {
                    Logger = loggerFactory.CreateLogger("AutoResolver");
                }
                else
                {
                    Logger = new NullLogger();
                }
            }
            
        }

        /// <summary>
        /// Called when the resolver has built up an object.
        /// </summary>
        /// <param name="args"></param>
        private void OnBuildUpCompleted(ResolveEventArgs args)
        {
            // Each resolver handles only objects built in its own container. Builds that produce
            // no instance are ignored.
            if (_container == args.Container && args.BuilderContext.Existing != null)
            {
                var existingObject = args.BuilderContext.Existing;
                
                // if the AutoResolver thread is not the GUI thread,
                // we must send resolution request to the GUI thread.
                // otherwise, we would encounter
                // System.InvalidOperationException: The calling thread cannot access this object because a different thread owns it.
                if( _threadMarshaller.IsInvokeRequired() )
                {
                    // Resolution and callbacks then run later on the marshalled thread, after this
                    // handler has already returned to the container.
                    _threadMarshaller.InvokeAsync(new Action<object>(ResolveAndNotify), existingObject);
                }
                else
                {
                    ResolveAndNotify(existingObject);
                }
            }
        }

        private void ResolveAndNotify(object existingObject)
        {
            if (_enableAutoResolve)
            {
                ResolveFor(existingObject);
            }

            // Iterates backwards because matched entries are removed inside the loop. Each matched
            // entry fires once and is then dropped.
            for (int i = _resolveForCallbacks.Count - 1; i >= 0; --i)
            {
                if (_resolveForCallbacks[i].ObjectRef.Target == existingObject)
                {
                    // Each matching entry triggers its own ResolveFor, so the registered to-types
                    // are resolved again for every waiting callback.
                    var result = ResolveFor(existingObject);
                    _resolveForCallbacks[i].Callback(result);
                    _resolveForCallbacks.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Called when a child container is created to create a linked AutoResolver that will be added as a child
        /// on this AutoResolver.
        /// </summary>
        /// <param name="child"></param>
        private void OnChildContainerCreated(IUnityContainer child)
        {
            // Only direct children of this resolver's container get a linked resolver here.
            // Grandchildren are handled by the child resolver's own subscription.
            if (_container == child.Parent)
            {
                // The child inherits the name and the enable flag. Passing this as parent lets
                // lookups fall back to this resolver's registrations.
                var resolver = new AutoResolver(child, _name, this, _enableAutoResolve);
                // Registering under the same name as this resolver means that resolving
                // AutoResolver from the child returns the child's resolver, not this one.
                if (string.IsNullOrEmpty(_name))
                {
                    child.RegisterInstance<AutoResolver>(resolver, new ContainerControlledLifetimeManager());
                }
                else
                {
                    child.RegisterInstance<AutoResolver>(_name, resolver, new ContainerControlledLifetimeManager());
                }
            }
        }

        /// <summary>
        /// Returns whether the AutoResolver will try to automatically resolve newly created objects
        /// </summary>
        public bool EnableAutoResolve
        {
            get
            {
                return _enableAutoResolve;
            }
        }

        /// <summary>
        /// Gets the name of the auto resolver.
        /// If a non-null/ empty value is returned, then the resolver has been registered as an instance
        /// with that name on the container. 
        /// The "Root" container will always have an AutoResolver registered with a null name.
        /// If a container is using the "AddAutoResolver" flag, then it will have it's own resolver with a non-null name.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        #region IAutoResolver Members

        /// <summary>
        /// Registers an un-auto-injected type with a type to be auto-injected into the un-auto-injected type.
        /// </summary>
        /// <param name="fromType">Most derived type to auto-inject to type into</param>
        /// <param name="toType">Type the auto-inject</param>
        public void Register(Type fromType, Type toType, AutoResolverLifetimeType lifetimeType)
        {
            // Registering the same pair twice adds the to-type twice, and each copy is resolved
            // separately.
            _registrations[fromType].Add(toType);
            _lifetimeMap[toType] = lifetimeType;
        }

        /// <summary>
        /// A dictionary of registered auto-injection bindings
        /// </summary>
        public IDictionary<Type, ICollection<Type>> Registrations
        {
            get
            {
                return _registrations; 
            }
        }

        /// <summary>
        /// Of resolved types, return a new instance of all types that are registered
        /// to auto-inject into the base type added.
        /// </summary>
        /// <param name="fromType"></param>
        /// <returns>A list of "from" values that a type should have.</returns>
        public IEnumerable<object> ResolveFor(Type fromType)
        {
            List<object> result = new List<object>();
            // Searches this resolver first, then its parents; the first resolver with any match
            // wins.
            var toTypes = FindToTypes(fromType);
            
            if (toTypes != null)
            {
                if (Logger.IsFineTraceEnabled && toTypes.FirstOrDefault()!= null)
                    Logger.FineTrace("Container index: {0}, From Type: {1}, To Types: {2}", this._containerIndex, fromType.GenericFriendlyName(), toTypes);

                //check to see if the concrete type is registered, if not register it as a singleton if it makes sense
                foreach (var toType in toTypes)
                {
                    //resolve the type.
                    var concreteType = _container.Resolve(toType);
                    var lifetimeType = FindLifetimeType(toType);
                    // The instance was just resolved above. Registering it makes later resolves of
                    // the to-type return this same object. Types that are already registered, or
                    // whose lifetime is None, are resolved fresh on every call.
                    if (lifetimeType != AutoResolverLifetimeType.None && !_container.IsRegistered(toType))
                    {
                        IInstanceLifetimeManager lifetimeManager = null;
                        // Only ContainterControlled gets a container-owned lifetime. Any other
                        // non-None value gets an externally controlled one, which Unity holds only
                        // weakly.
                        if (lifetimeType == AutoResolverLifetimeType.ContainterControlled)
                        {
                            lifetimeManager = new ContainerControlledLifetimeManager();
                        }
                        else
                        {
                            lifetimeManager = new ExternallyControlledLifetimeManager();
                        }
                        _container.RegisterInstance(toType, concreteType, lifetimeManager);
                    }
                    //add it to the result
                    result.Add(concreteType);
                    // Tracked so that ClearResolvedInstances can later empty the lifetime managers
                    // holding it.
                    _resolvedObjects.Add(concreteType);
                }
            }

            return result;
        }

        /// <summary>
        /// Takes the specified object, finds all the types it inherits from that would have matching registrations for an implementation of the given type
        /// (from the Registrations collection), then finds the property that has marked with the AutoResolverDependency attributed and sets the property
        /// to the all returned instances.
        /// </summary>
        /// <param name="obj"></param>
        public IEnumerable<object> ResolveFor(object obj)
        {
            IEnumerable<object> resolvedObjects = Enumerable.Empty<object>();
            // A null object yields an empty result, and nothing is injected.
            if (obj != null)
            {
                resolvedObjects = ResolveFor(obj.GetType());
            }

            foreach (var rObj in resolvedObjects)
            {
                // Only the first public instance property carrying the attribute is set, inherited
                // ones included. Resolved objects without such a property are returned untouched.
                // SetValue throws if the property has no setter or its type cannot take obj.
                var propInfo = rObj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy).
                               FirstOrDefault(p => p.IsDefined(typeof(AutoResolverDependencyAttribute), true));
                              
                if (propInfo != null)
                {
                    propInfo.SetValue(rObj, obj, null);
                }
            }

            return resolvedObjects;
        }

        class ResolveForCallbackEntry
        {
            /// <summary>
            /// Weak, so a queued callback does not keep the object being built alive.
            /// </summary>
            public WeakReference ObjectRef { get; set; }
            public Action<IEnumerable<object>> Callback { get; set; }

            public ResolveForCallbackEntry(object obj, Action<IEnumerable<object>> callback)
            {
                ObjectRef = new WeakReference(obj);
                Callback = callback;
            }
        }

        List<ResolveForCallbackEntry> _resolveForCallbacks = new List<ResolveForCallbackEntry>();
        private IThreadMarshaller _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();

        public void ResolveForCallback(object obj, Action<IEnumerable<object>> callback)
        {
            IEnumerable<object> resolvedObjects = Enumerable.Empty<object>();
            // For a null object nothing happens, and the callback is never invoked.
            if (obj != null)
            {
                if (!CATContainerExtension.IsResolving(_container, obj.GetType(), null))
                {
                    // When the type is not being resolved, injection and the callback run
                    // synchronously on the caller's thread.
                    resolvedObjects = ResolveFor(obj);
                    if (callback != null)
                    {
                        callback.Invoke(resolvedObjects);
                    }
                }
                else
                {
                    // the object is still being built up, the callback is invoked in OnBuildUpCompleted
                    _resolveForCallbacks.Add(new ResolveForCallbackEntry(obj, callback));
                }
            }
        }

        public void ClearResolvedInstances()
        {
            ClearResolvedInstancesHelper();

            // iterate through all parents, this allows us to clear resolved instances for all children from one root
            AutoResolver current = this._parent;
            // This walks toward the root only. This resolver and its ancestors are cleared;
            // siblings and descendants are not.
            while(current != null)
            {
                current.ClearResolvedInstancesHelper();
                current = current._parent;
            }
        }

        private void ClearResolvedInstancesHelper()
        {
            foreach (var obj in _resolvedObjects)
            {
                // Empties every lifetime manager in this container whose value is this exact
                // reference.
                _container.ClearInstance(obj);
            }
            // The tracking list is cleared even if some objects were not found in any
            // registration.
            _resolvedObjects.Clear();
        }

        /// <summary>
        /// Finds all types registered for auto injection based on a from interface the instance being created implements or
        /// from the base types it's derived from.
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        private IEnumerable<Type> FindToTypes(Type t)
        {
            // Returns the first non-null match found walking up the chain. A parent's
            // registrations are never merged with those of a closer resolver.
            var types = FindToTypes(t, Registrations);
            if (types != null)
            {
                return types;
            }

            AutoResolver parent = _parent;
            while (parent != null)
            {
                types = FindToTypes(t, parent.Registrations);
                if (types != null)
                {
                    return types;
                }
                else
                {
                    parent = parent._parent;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches for the registration for the within this AutoResolver and all its parents.
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        private AutoResolverLifetimeType FindLifetimeType(Type t)
        {
            AutoResolverLifetimeType result = AutoResolverLifetimeType.None;
            bool found = _lifetimeMap.TryGetValue(t, out result);
            if (found)
            {
                return result;
            }

            AutoResolver r = this._parent;
            // The nearest resolver that holds a lifetime for the type wins.
            while (r != null && found == false)
            {
                found = r._lifetimeMap.TryGetValue(t, out result);
                r = r._parent; 
            }

            return result;
        }

        /// <summary>
        /// Used internally to find type registered to auto inject based on a giving from type.
        /// </summary>
        /// <param name="fromType"></param>
        /// <param name="registrations"></param>
        /// <returns></returns>
        private static IEnumerable<Type> FindToTypes(Type fromType, IDictionary<Type, ICollection<Type>> registrations)
        {
            // Returning null rather than an empty list tells the caller to keep searching parents.
            if (registrations.Count == 0)
            {
                return null;
            }

            // Matches registrations keyed by fromType itself or by any type
            // GetMostDerivedInterfaces returns for it. Results from several matching keys are
            // concatenated in that order.
            var types = fromType.GetMostDerivedInterfaces().Add(fromType);
            List<Type> result = new List<Type>();
            foreach (var type in types)
            {
                if (registrations.ContainsKey(type))
                {
                    result.AddRange(registrations[type]);
                }
            }

            if (result.Count > 0)
            {
                return result;
            }

            return null;
        }

       
        /// <summary>
        /// Gets all the types that a given type should be able to 
        /// be found as.  i.e interfaces, base types etc.
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        private static IEnumerable<Type> GetAllFromTypes(Type t)
        {
            Collection<Type> result = new Collection<Type>();
            result.Add(t);
            Type parent = t.BaseType;
            while (parent != null && parent != typeof(System.Object))
            {
                result.Add(parent);
                parent = parent.BaseType;
            }

            return t.GetInterfaces().Concat(result);
        }

        #endregion
    }

   
}
