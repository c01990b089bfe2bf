using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using Unity.Lifetime;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Applications.Unity;
using System.Collections.ObjectModel;
using ResolveEventArgs = EVTARA.FIT.Applications.Unity.ResolveEventArgs;

namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// Extension methods for the unity container
    /// </summary>
    public static class CATUnityExtensions
    {
        /// <summary>
        /// The handlers are attached the first time this class is used. ResolveExistingOrCallBack
        /// always triggers that first use before it queues a callback.
        /// </summary>
        static CATUnityExtensions()
        {
            CATContainerExtension.BuildUpCompleted += OnBuildUpCompleted;
            CATContainerExtension.InstanceRegistered += OnInstanceRegistered;
            _PendingResolveCallbacks = new Dictionary<int, ResolveCallbackEntry>();
        }

        #region Setup Callback Handlers

        /// <summary>
        /// Holds the callbacks waiting on one key made of type, name and container.
        /// </summary>
        private class ResolveCallbackEntry
        {
            public int ID { get; private set; }
            public List<WeakDelegateReference> Callbacks { get; private set; }

            public ResolveCallbackEntry(int id)
            {
                this.ID = id;
                Callbacks = new List<WeakDelegateReference>();
            }

            public void DoCallback(object item)
            {
                foreach (var callbackReference in Callbacks)
                {
                    // Callbacks whose Target is null are skipped but not removed.
                    Delegate callback = callbackReference.Target;
                    if (callback != null)
                    {
                        // DynamicInvoke wraps a callback's exception in TargetInvocationException.
                        // A throwing callback stops the later ones and leaves the entry in place,
                        // because removal happens after DoCallback.
                        callback.DynamicInvoke(item);
                    }
                }
            }
        }

        private static void OnBuildUpCompleted(ResolveEventArgs e)
        {
            // check to see if there is a callback for this instance
            object existingObject = e.BuilderContext.Existing;
            // The originally requested key is used. A callback waiting on an interface therefore
            // fires when that interface is resolved, not when the concrete type is built directly.
            string name = e.BuilderContext.OriginalBuildKey.Name;
            Type type = e.BuilderContext.OriginalBuildKey.Type;
            // Must match the key built in ResolveExistingOrCallBack. A null name or type
            // contributes 0. For example, type hash 0x0F, a null name and container hash 0x30 give
            // 0x0F ^ 0 ^ 0x30 = 0x3F. Because the container hash is part of the key, a build in a
            // child container never answers a callback registered on its parent.
            int id = (type != null ? type.GetHashCode() : 0) ^
                     (name != null ? name.GetHashCode() : 0) ^
                     e.Container.GetHashCode();
            if (_PendingResolveCallbacks.ContainsKey(id))
            {
                // there's a callback for this type and name
                _PendingResolveCallbacks[id].DoCallback(existingObject);
                // Callbacks fire once; the next build-up of the same key finds no entry.
                _PendingResolveCallbacks.Remove(id);
            }
        }

        /// <summary>
        /// Instances added with RegisterInstance skip build-up, so this is the path that answers
        /// callbacks waiting on them.
        /// </summary>
        private static void OnInstanceRegistered(InstanceRegisteredEventArgs e)
        {
            // check to see if there is a callback for this instance
            object existingObject = e.Instance;
            string name = e.Name;
            Type type = e.RegisteredType;
            int id = (type != null ? type.GetHashCode() : 0) ^
                     (name != null ? name.GetHashCode() : 0) ^
                     e.Container.GetHashCode();
            if (_PendingResolveCallbacks.ContainsKey(id))
            {
                // there's a callback for this type and name
                _PendingResolveCallbacks[id].DoCallback(existingObject);
                _PendingResolveCallbacks.Remove(id);
            }
        }

        #endregion

        #region Member Methods
        /// <summary>
        /// Gets or sets the root container, useful for when we have child containers
        /// and we don't know what the root container is for ILoggerFactory.
        /// </summary>
        public static IUnityContainer RootContainer { get; set; }

        /// <summary>
        /// Registers instance under the hood with a weak reference collection of the instance auto removes
        /// when all instances are null.
        /// 
        /// To un-register the instance, call unity.RemoveInstance().
        /// </summary>
        /// <param name="container"></param>
        /// <param name="instance"></param>
        public static void AddInstance<T>(this IUnityContainer container, T instance)
        {
            // For example, T = IFoo gives "CATUnityExtensions.Collection<IFoo>". The registered
            // type WeakReferenceCollection<T> keeps apart types that share a simple name.
            string name = string.Format("{0}.Collection<{1}>", typeof(CATUnityExtensions).Name, typeof(T).Name);
            WeakReferenceCollection<T> items = null;
            if (!container.IsRegistered<WeakReferenceCollection<T>>(name))
            {
                items = new WeakReferenceCollection<T>();
                // Container-controlled, so the collection lives as long as this container does.
                container.RegisterInstance(name, items, new ContainerControlledLifetimeManager());
            }
            else
            {
                items = container.Resolve<WeakReferenceCollection<T>>(name);
            }

            items.Add(instance);
        }

        /// <summary>
        /// Removes the instance from the collection created with AddInstance().
        /// </summary>
        /// <param name="container"></param>
        /// <param name="instance"></param>
        public static void RemoveInstance<T>(this IUnityContainer container, T instance)
        {
            string name = string.Format("{0}.Collection<{1}>", typeof(CATUnityExtensions).Name, typeof(T).Name);
            if (container.IsRegistered<WeakReferenceCollection<T>>(name))
            {
                WeakReferenceCollection<T> items = container.Resolve<WeakReferenceCollection<T>>(name);
                items.Remove(instance);
            }
        }

        /// <summary>
        /// Gets all the instances registered using AddInstance<T>() method and enumerates them out.
        /// </summary>
        public static IEnumerable<T> Instances<T>(this IUnityContainer container)
        {
            string name = string.Format("{0}.Collection<{1}>", typeof(CATUnityExtensions).Name, typeof(T).Name);
            if (container.IsRegistered<WeakReferenceCollection<T>>(name))
            {
                WeakReferenceCollection<T> items = container.Resolve<WeakReferenceCollection<T>>(name);
                // Returns the stored collection itself, not a snapshot, so later AddInstance and
                // RemoveInstance calls show through.
                return items;
            }

            // If AddInstance was never called for T on this container, this returns an empty
            // sequence and registers nothing.
            return Enumerable.Empty<T>();
        }


        /// <summary>
        /// Searches through the registrations to find where this scoped instance lives and resets it to null.  This should force the object destructors etc. to run
        /// so the object does not live on payed for by the container.
        /// </summary>
        /// <param name="container"></param>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static bool ClearInstance(this IUnityContainer container, object instance)
        {
            // Uses reference equality. Every registration whose current value is this exact object
            // is emptied, not only the first.
            var allInstances = from locatedInstance in container.Registrations
                               where locatedInstance.LifetimeManager != null && locatedInstance.LifetimeManager.GetValue() == instance
                               select locatedInstance.LifetimeManager;

            foreach (var manager in allInstances)
            {
                manager.RemoveValue();
            }

            return false;
        }

        /// <summary>
        /// Finds the root container.
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        public static IUnityContainer Root(this IUnityContainer container)
        {
            IUnityContainer current = container;
            while (current.Parent != null)
            {
                current = current.Parent;
            }

            return current;
        }

        /// <summary>
        /// Registers the the interface TInterface to So that implementations can be added and removed at
        /// runtime using IInterfaceHub<TInterface>.
        /// </summary>
        /// <typeparam name="TInterface"></typeparam>
        /// <typeparam name="THub"></typeparam>
        /// <param name="container"></param>
        /// <param name="lifetime"></param>
        /// <remarks>After calling this, an implementation of the singleton instance of type TInterface will be persistantly managed in the
        /// container as IInterfaceHub<TInterface>.
        /// 
        /// The LifetimeManager passed in will govern the lifetime of any IInterfaceHub<TInterface> beyond the singleton instance
        /// of type TInterface.  You can think of the LifetimeManager passed in as the "suggested" lifetime of the interface when it's 
        /// 1st registered into the hub.
        /// 
        /// </remarks>
        public static void RegisterInterfaceHub<TInterface, THub>(this IUnityContainer container, LifetimeManager lifetime)
            where TInterface : class
            where THub : IInterfaceHub<TInterface>, TInterface
        {
            // The cast throws InvalidCastException if the given lifetime manager cannot be used
            // for type registrations.
            container.RegisterType<IInterfaceHub<TInterface>, THub>((ITypeLifetimeManager)lifetime);
            // TInterface has no lifetime of its own. Each resolve goes through the hub
            // registration, so TInterface follows the hub's lifetime.
            container.RegisterFactory<TInterface>(c => c.Resolve<IInterfaceHub<TInterface>>());
        }


        /// <summary>
        /// Adds the an impementation of the registered interface to the hub.
        /// </summary>
        /// <typeparam name="TInterface"></typeparam>
        /// <param name="container"></param>
        /// <param name="impl"></param>
        public static void AddImplementation<TInterface>(this IUnityContainer container, TInterface impl)
            where TInterface : class
        {
            try
            {
                var hub = container.Resolve<IInterfaceHub<TInterface>>();
                hub.AddImplementation(impl);
            }
            catch
            {
                // Any failure, including one thrown by the hub's AddImplementation, falls back to
                // registering impl as TInterface's default instance. This replaces any earlier
                // default.
                container.RegisterInstance<TInterface>(impl);
            }
        }

        /// <summary>
        /// Removes an implementation form the IInterfaceHub.
        /// </summary>
        /// <typeparam name="TInterface"></typeparam>
        /// <param name="container"></param>
        /// <param name="impl"></param>
        public static void RemoveImplementation<TInterface>(this IUnityContainer container, TInterface impl)
            where TInterface : class
        {
            try
            {
                var hub = container.Resolve<IInterfaceHub<TInterface>>();
                hub.RemoveImplementation(impl);
            }
            catch
            {
                // Without a hub, only the first registration of TInterface holding impl is
                // emptied; the registration itself remains.
                var registration = container.Registrations.Where(r => r.RegisteredType == typeof(TInterface) && r.LifetimeManager != null && r.LifetimeManager.GetValue() == impl).FirstOrDefault();
                if (registration != null)
                {
                    registration.LifetimeManager.RemoveValue();
                }
            }
        }

        public static void RegisterInterfaceSwitch<TInterface, TSwitch>(this IUnityContainer container, LifetimeManager lifetime)
            where TInterface : class
            where TSwitch : IInterfaceSwitch<TInterface>, TInterface
        {
            container.RegisterType<IInterfaceSwitch<TInterface>, TSwitch>((ITypeLifetimeManager)lifetime);
            // Each registration needs its own lifetime manager, so a new one of the same type is
            // created here. That type must have a public parameterless constructor; otherwise
            // GetConstructor returns null and Invoke throws NullReferenceException.
            lifetime = lifetime.GetType().GetConstructor(new Type[] { }).Invoke(new object[] { }) as LifetimeManager;
            container.RegisterType<TInterface, TSwitch>((ITypeLifetimeManager)lifetime);
        }

        /// <summary>
        /// Set /changes an implementation form the IInterfaceSwitch.
        /// </summary>
        /// <typeparam name="TInterface"></typeparam>
        /// <param name="container"></param>
        /// <param name="impl"></param>
        public static void SetImplementation<TInterface>(this IUnityContainer container, TInterface impl)
            where TInterface : class
        {
            try
            {
                var hub = container.Resolve<IInterfaceSwitch<TInterface>>();
                hub.SetImplementation(impl);
            }
            catch
            {
                // Same fallback as AddImplementation: impl becomes TInterface's default instance.
                container.RegisterInstance<TInterface>(impl);
            }
        }

        /// <summary>
        /// Returns any already resolved instances of the given T Type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="container"></param>
        /// <returns></returns>
        public static T ResolveExisting<T>(this IUnityContainer container)
        {
            return container.ResolveExisting<T>(null);
        }

        /// <summary>
        /// Returns any already resolved named instances of the given T Type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="container"></param>
        public static T ResolveExisting<T>(this IUnityContainer container, string name)
        {
            bool success;
            return container.ResolveExisting<T>(name,out success);
        }

        /// <summary>
        /// Used internally to see if the given instance is already resolved.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="container"></param>
        /// <param name="name"></param>
        /// <param name="success"></param>
        /// <returns></returns>
        private static T ResolveExisting<T>(this IUnityContainer container, string name, out bool success)
        {
            // Only inspects lifetime manager values and never constructs anything. The name must
            // match exactly, and null selects the default registration.
            var registeredValues = from i in container.Registrations
                                   where i.RegisteredType == typeof(T) && i.Name == name && i.LifetimeManager != null
                                   select i.LifetimeManager.GetValue();
            
            var existingInstances = registeredValues.Where(o => o != null).OfType<T>();

            // success distinguishes a missing instance from one that equals default(T).
            success = existingInstances.Count() > 0;
            return existingInstances.FirstOrDefault();
        }

        /// <summary>
        /// Returns registered instance if there is one.
        /// otherwise, the callback will be invoked after the instance has been constructed by the container.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="container"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public static T ResolveExistingOrCallBack<T>(this IUnityContainer container, Action<T> callback)
        {
            return container.ResolveExistingOrCallBack<T>(null, callback);
        }

        /// <summary>
        /// Returns registered instance if there is one.
        /// otherwise, the callback will be invoked after the instance has been constructed by the container.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="container"></param>
        /// <param name="name"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public static T ResolveExistingOrCallBack<T>(this IUnityContainer container, string name, Action<T> callback)
        {
            bool success;
            var result = container.ResolveExisting<T>(name, out success);

            // When nothing is found, default(T) is returned now. The callback runs later, once, on
            // the next build-up or instance registration of T under this name in this same
            // container.
            if (!success)
            {
                // register a callback for this type and possibly name
                int id = (typeof(T).GetHashCode()) ^
                         (name != null ? name.GetHashCode() : 0) ^
                         container.GetHashCode();
                var entry = _PendingResolveCallbacks.Get(id);
                if (entry == null)
                {
                    entry = new ResolveCallbackEntry(id);
                    _PendingResolveCallbacks.Add(id, entry);
                }
                
                // Several calls with the same key add to one shared entry.
                entry.Callbacks.Add(new WeakDelegateReference(callback));
            }
            else
            {
                // instance is already created, invoke callback
                if (callback != null)
                {
                    // When the instance is found, the callback runs synchronously before this
                    // method returns.
                    callback(result);
                }
            }

            return result;
        }

        private static Dictionary<int, ResolveCallbackEntry> _PendingResolveCallbacks;

        /// <summary>
        /// Tries to resolve the given instance from the container but instead of returning null if it fails,
        /// it returns the default instance of T.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="container"></param>
        /// <returns></returns>
        public static T TryResolve<T>(this IUnityContainer container)
        {
            // Only ResolutionFailedException is swallowed; any other exception propagates. For
            // reference types the fallback value is null.
            T result = default(T);
            try
            {
                result = container.Resolve<T>();
            }
            catch (ResolutionFailedException)
            {
            }

            return result;
        }

        /// <summary>
        /// Tries to resolve the given instance from the container but instead of returning null if it fails,
        /// it returns the default instance of T.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="container"></param>
        /// <returns></returns>
        public static T TryResolve<T>(this IUnityContainer container, string name)
        {
            T result = default(T);
            try
            {
                result = container.Resolve<T>(name);
            }
            catch (ResolutionFailedException)
            {
            }

            return result;
        }
        #endregion

       
    }
}
