using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Logging;
using Microsoft.Practices.Prism.Events;
using Unity;
using Unity.Builder;
using Unity.Events;
using Unity.Extension;
using Unity.Lifetime;
using Unity.Strategies;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.Applications.Unity
{
	/// <summary>
	/// <para>Specialized unity container extension which supports several extra features, including:</para>
	///	<para>* Raising events when Resolve calls are being processed</para>
	///	<para>* Guarding against "get thy self" type dependencies, where a constructor will try
	///		to resolve the type being resolved.</para>
	///	<para>* Raising events when child containers are created</para>
	///	<para>* Automatically adding the extension to each child container</para>
	/// </summary>
	public class CATContainerExtension : UnityContainerExtension, IDisposable
	{
		/// <summary>
		/// Event called when an object is about to have the ObjectBuilder pipeline executed on it.
		/// </summary>
		public static event Action<ResolveEventArgs> PreviewResolve
		{
			add
			{
				_PreviewResolveEvent.Subscribe(value);
			}
			remove
			{
				_PreviewResolveEvent.Unsubscribe(value);
			}
		}

		/// <summary>
		/// Event called when an object has finished being built with the ObjectBuilder pipeline.
		/// </summary>
		public static event Action<ResolveEventArgs> BuildUpCompleted
		{
			add
			{
				// Passing false keeps only a weak reference to the handler, so a subscriber has to
				// keep the delegate's target alive itself.
				_BuildUpCompletedEvent.Subscribe(value, false);
			}
			remove
			{
				_BuildUpCompletedEvent.Unsubscribe(value);
			}
		}

		/// <summary>
		/// Event raised when a new child container has been created.
		/// </summary>
		public static event Action<IUnityContainer> ChildContainerCreated
		{
			add
			{
				_ChildContainerCreated.Subscribe(value, false);
			}
			remove
			{
				_ChildContainerCreated.Unsubscribe(value);
			}
		}

		/// <summary>
		/// Event raised when the constructor has been invoked on an instance, but before
		/// properties and other members are populated.
		/// </summary>
		public static event Action<ResolveEventArgs> ConstructorCompleted
		{
			add
			{
				_ConstructorCompletedEvent.Subscribe(value, false);
			}
			remove
			{
				_ConstructorCompletedEvent.Unsubscribe(value);
			}
		}

		/// <summary>
		/// Event raised after an instance has been registered.
		/// </summary>
		public static event Action<InstanceRegisteredEventArgs> InstanceRegistered
		{
			add
			{
				_InstanceRegisteredEvent.Subscribe(value, false);
			}
			remove
			{
				_InstanceRegisteredEvent.Unsubscribe(value);
			}
		}

		/// <summary>
		/// Gets or sets the logger to use in all containers.
		/// </summary>
		public static ILogger Logger
		{
			get;
			set;
		}

		private static WeakReferenceCollection<IUnityContainer> _AllContainers 
			= new WeakReferenceCollection<IUnityContainer>();
		private static CompositePresentationEvent<ResolveEventArgs> _BuildUpCompletedEvent 
			= new CompositePresentationEvent<ResolveEventArgs>();
		private static CompositePresentationEvent<ResolveEventArgs> _ConstructorCompletedEvent 
			= new CompositePresentationEvent<ResolveEventArgs>();
		private static CompositePresentationEvent<ResolveEventArgs> _PreviewResolveEvent 
			= new CompositePresentationEvent<ResolveEventArgs>();
		private static CompositePresentationEvent<IUnityContainer> _ChildContainerCreated 
			= new CompositePresentationEvent<IUnityContainer>();
		private static CompositePresentationEvent<InstanceRegisteredEventArgs> _InstanceRegisteredEvent 
			= new CompositePresentationEvent<InstanceRegisteredEventArgs>();
		private static Dictionary<int, WeakReference> _ContainerMap 
			= new Dictionary<int, WeakReference>();
		private static WeakReferenceCollection<CATContainerExtension> _MyExtensions 
			= new WeakReferenceCollection<CATContainerExtension>();
		private static Dictionary<int, int> _ContainerIndexMap 
			= new Dictionary<int, int>();
		private static int _NextContainerIndex = 0;
		private string _name;
		private BuildUpContext _lastBuilderContext;
		private static Dictionary<int, Stack<BuildUpContext>> _resolveStackMap = new Dictionary<int, Stack<BuildUpContext>>();
		private bool _disposed;

		/// <summary>
		/// Standard constructor.
		/// </summary>
		public CATContainerExtension()
			: this("[no-name]")
		{ }

		/// <summary>
		/// Constructor for an extension that is not the root extension.
		/// </summary>
		private CATContainerExtension(bool isRoot)
			: this("[no-name]")
		{
			// The string constructor runs the field initializers, which set _isRootExtension to
			// true. This body then turns it off for child extensions.
			_isRootExtension = false;
		}

		private bool _isRootExtension = true;
		private Set<BuildUpContext> _buildCompletedContexts = new Set<BuildUpContext>();
		private List<ResolveEventArgs> _pendingBuildUpCompleted = new List<ResolveEventArgs>();

		/// <summary>
		/// Constructor
		/// </summary>
		public CATContainerExtension(string name)
		{
			_name = name;
		}

		/// <summary>
		/// Initializes the extension.  This gets called when added to the container.
		/// </summary>
		protected override void Initialize()
		{
			Context.ChildContainerCreated += Context_ChildContainerCreated;
			Context.RegisteringInstance += Context_RegisteringInstance;

			_AllContainers.Add(Container);
			// Indexes count up in order of initialization and appear in trace output as "Container
			// N".
			_ContainerIndexMap[Container.GetHashCode()] = _NextContainerIndex++;

			_ContainerMap[Context.Policies.GetHashCode()] = new WeakReference(Container);

			// Only the root extension adds strategies, one per build stage. Child extensions still
			// hook events and record their container.
			if (_isRootExtension)
			{
				int stagesCount = Enum.GetValues(typeof(UnityBuildStage)).Length;
				for (int i = 0; i < stagesCount; i++)
				{
					Context.Strategies.Add(new CATBuilderStrategy(this, (UnityBuildStage)i), (UnityBuildStage)i);
				}
			}

			// Guards against a second entry if the same extension is initialized again.
			if (!_MyExtensions.Contains(this))
			{
				_MyExtensions.Add(this);
			}
		}

		/// <summary>
		/// Disposes of all child and root containers.
		/// </summary>
		public static void DisposeAll()
		{
			// DisposeAll is final teardown. Afterwards the static events and collections are null,
			// and calling DisposeAll again returns at once.
			if (_AllContainers == null) return;

			foreach (IUnityContainer container in _AllContainers)
			{
				container.Dispose();
			}

			_AllContainers.Clear();
			_MyExtensions.Clear();
			_BuildUpCompletedEvent = null;
			_PreviewResolveEvent = null;
			_ChildContainerCreated = null;
			_ConstructorCompletedEvent = null;
			_InstanceRegisteredEvent = null;

			_ContainerMap.Clear();
			_ContainerMap = null;
			_MyExtensions = null;
			_AllContainers = null;
		}

		private void Context_ChildContainerCreated(object sender, ChildContainerCreatedEventArgs e)
		{
			// Add the extension to the new child container
			e.ChildContainer.AddExtension(new CATContainerExtension(false));

			_ChildContainerCreated.Publish(e.ChildContainer);
		}

		private void Context_RegisteringInstance(object sender, RegisterInstanceEventArgs e)
		{
			var args = new InstanceRegisteredEventArgs(Container, e.Instance, e.RegisteredType, e.Name, e.LifetimeManager);
			_InstanceRegisteredEvent.Publish(args);
		}

		public static IUnityContainer ContainerFromObject(object obj)
		{
			IUnityContainer retContainer = null;

			foreach (IUnityContainer container in _AllContainers)
			{
				// The == here is reference equality on object. The first container, in
				// _AllContainers order, whose registration holds obj wins. Null means none does.
				if (container.Registrations.Where(r => r.LifetimeManager != null && r.LifetimeManager.GetValue() == obj).FirstOrDefault() != null)
				{
					retContainer = container;
					break;
				}
			}

			return retContainer;
		}

		/// <summary>
		/// Gets the list of known containers.
		/// </summary>
		public static IEnumerable<IUnityContainer> Containers
		{
			get
			{
				// Callers get a copy, so they cannot change the static list of containers.
				WeakReferenceCollection<IUnityContainer> ret = new WeakReferenceCollection<IUnityContainer>();
				ret.AddRange(_AllContainers);

				return ret;
			}
		}

		public static int GetContainerIndex(IUnityContainer container)
		{
			// -1 means the container was never initialized with this extension.
			int retIndex = -1;
			int hashCode = container.TryGetHashCode();

			if (_ContainerIndexMap.ContainsKey(hashCode))
			{
				retIndex = _ContainerIndexMap[hashCode];
			}

			return retIndex;
		}

		public static void PrintObjectCounts(IUnityContainer container)
		{
			var objects = GetRegistrationObjectsExclusive(container);
			// Type names are listed alphabetically with their counts from the lookup.
			var types = objects
				.Select(o => o.GetType().GenericFriendlyName()).Distinct()
				.OrderBy(s => s);
			var grouped = objects.ToLookup(o => o.GetType().GenericFriendlyName());
			var count = objects.Count();
			Console.WriteLine("Total object count: " + count);
			foreach (var type in types)
			{
				Console.WriteLine("    {0}: {1}", type, grouped[type].Count());
			}
		}

		public static IEnumerable<object> GetLifetimeObjectsExclusive(IUnityContainer container)
		{
			IEnumerable<object> retEnumerable = GetLifetimeObjects(container);
			if (container.Parent == null)
			{
				foreach (var c in _AllContainers.Where(c => c.Parent == container))
				{
					retEnumerable = retEnumerable.Except(GetLifetimeObjects(c));
				}
			}
			else
			{
				// A child container gives up the objects its parent also holds. A root container
				// gives up those held by its direct children. Except also removes duplicates, and
				// the query is deferred, so it reflects the containers when it is enumerated.
				retEnumerable = retEnumerable.Except(GetLifetimeObjects(container.Parent));
			}

			return retEnumerable;
		}

		/// <summary>
		/// Gets all objects with an associated lifetime manager in the supplied container.
		/// </summary>
		/// <param name="container">The container being queried for objects.</param>
		/// <returns>A list of objects with an associated lifetime.</returns>
		public static IEnumerable<object> GetLifetimeObjects(IUnityContainer container)
		{
			IEnumerable<object> retLifetimeObjects = Enumerable.Empty<object>();
			ExtensionContext context = GetContext(container);

			if (context != null && context.Lifetime != null)
			{
				// Leaves out empty slots, NoValue, and any object whose type namespace contains
				// "Settings".
				retLifetimeObjects = context.Lifetime.OfType<LifetimeManager>()
					.Select(ltm => ltm.GetValue())
					.Where(o => o != null && o != LifetimeManager.NoValue && !o.GetType().Namespace.Contains("Settings"))
					.Distinct();
			}

			return retLifetimeObjects;
		}

		public static IEnumerable<object> GetRegistrationObjectsExclusive(IUnityContainer container)
		{
			var x1 = GetRegistrationObjects(container);
			if (container.Parent == null)
			{
				foreach (var childContainer in _AllContainers.Where(c => c.Parent == container))
				{
					var x2 = GetRegistrationObjects(childContainer).Except(x1).ToArray();
					x1 = x1.Except(x2);
				}
			}
			else
			{
				// A child container leaves out objects its parent also registers.
				x1 = x1.Except(GetRegistrationObjects(container.Parent));
			}

			return x1;
		}

		/// <summary>
		/// Gets objects associated with registrations.
		/// </summary>
		public static IEnumerable<object> GetRegistrationObjects(IUnityContainer container)
		{
			IEnumerable<object> retObjectEnumerable = Enumerable.Empty<object>();

			if (container != null && container.Registrations != null)
			{
				retObjectEnumerable = container.Registrations
					.Where(r => r.LifetimeManager != null)
					.Select(r => r.LifetimeManager.GetValue())
					.Where(o => o != null && o != LifetimeManager.NoValue && !o.GetType().Namespace.Contains("Settings"))
					.Distinct();
			}

			return retObjectEnumerable;
		}

		/// <summary>
		/// Tells whether the type is currently being resolved.
		/// </summary>
		public static bool IsResolving(IUnityContainer container, Type t, string name)
		{
			Stack<BuildUpContext> stack;

			// Stacks are per container, keyed by hash code. A match needs a stacked type
			// assignable from t and an equal name, so a null name only matches a null name.
			if ((_resolveStackMap.TryGetValue(container.GetHashCode(), out stack)) && 
				(stack.FirstOrDefault(context => context.OriginalBuildKey.Type.IsAssignableFrom(t) &&
				context.OriginalBuildKey.Name == name) != null))
			{
				return true;
			}

			return false;
		}

		private static IUnityContainer ContainerFromBuilderContext(
			BuildUpContext context)
		{
			return context.Container;
		}

		/// <summary>
		/// Gets the extension context for the supplied container.
		/// </summary>
		/// <param name="container">The instance of interest.</param>
		/// <returns>Context for the container if the extension found; null otherwise.</returns>
		public static ExtensionContext GetContext(IUnityContainer container)
		{
			// Null when the container has no CATContainerExtension.
			foreach (CATContainerExtension ext in _MyExtensions)
			{
				if (ext.Container == container)
				{
					return ext.Context;
				}
			}

			return null;
		}

		private void OnBuilderStrategyPreBuildUp(BuildUpContext context, UnityBuildStage stage)
		{
			
			if (stage == UnityBuildStage.Setup)
			{
				var stack = GetOrCreateStack(context);
				int depth = stack.Count;
				// The push happens before PreviewResolve is published, so IsResolving already
				// reports this type to the event's handlers.
				stack.Push(context);

				var container = ContainerFromBuilderContext(context);
				RaisePreviewResolveEvent(this, new ResolveEventArgs(context, container));
				if (Logger != null && Logger.IsFineTraceEnabled)
				{
					int contIndex = GetContainerIndex(container);
					Type t = context.OriginalBuildKey.Type;
					// Tracing covers only types in the EVTARA.FIT namespaces, leaving out names
					// starting with IEvent or ILogger.
					if (t.Namespace.StartsWith("EVTARA.FIT") &&
						!t.Name.StartsWith("IEvent") &&
						!t.Name.StartsWith("ILogger"))
					{
						string str = "[" + t.Name;
						if (!string.IsNullOrEmpty(context.OriginalBuildKey.Name))
						{
							str += ", \"" + context.OriginalBuildKey.Name + "\"";
						}
						str += "]";
						Logger.FineTrace("Container {0}: Push {1}, stack depth {2}",
							contIndex, str, stack.Count);
					}
				}
			}
			else if (stage == UnityBuildStage.Creation)
			{
				var container = ContainerFromBuilderContext(context);
				_ConstructorCompletedEvent.Publish(new ResolveEventArgs(context, container));
			}
		}

		private Stack<BuildUpContext> GetOrCreateStack(BuildUpContext context)
		{
			var container = ContainerFromBuilderContext(context);
			if (container != null)
			{
				Stack<BuildUpContext> retStack = null;
				if (!_resolveStackMap.ContainsKey(container.GetHashCode()))
				{
					retStack = new Stack<BuildUpContext>();
					_resolveStackMap.Add(container.GetHashCode(), retStack);
				}
				else
				{
					retStack = _resolveStackMap[container.GetHashCode()];
				}

				return retStack;
			}

			// With no container, the stack is a throwaway and the push is not kept. TryGetStack
			// behaves the same way and never adds to the map.
			return new Stack<BuildUpContext>();
		}

		void OnBuilderStrategyPostBuildUp(BuildUpContext context, UnityBuildStage stage)
		{
			if (stage == UnityBuildStage.Lifetime)
			{
				// Reaching the Lifetime stage's post-build-up marks this build as finished. Only
				// marked contexts queue a BuildUpCompleted event when their Setup stage unwinds.
				_buildCompletedContexts.Add(context);
			}
			else if (stage == UnityBuildStage.Setup)
			{
				if (_buildCompletedContexts.Contains(context))
				{
					_buildCompletedContexts.Remove(context);
					var container = ContainerFromBuilderContext(context);
					_pendingBuildUpCompleted.Add(new ResolveEventArgs(context, container));
				}

				var stack = TryGetStack(context);
				if (stack.Count > 0)
				{
					stack.Pop();
					if (Logger != null && Logger.IsFineTraceEnabled)
					{
						int contIndex = GetContainerIndex(ContainerFromBuilderContext(context));
						Type t = context.OriginalBuildKey.Type;
						if (t.Namespace.StartsWith("EVTARA.FIT") &&
							!t.Name.StartsWith("IEvent") &&
							!t.Name.StartsWith("ILogger"))
						{
							string str = "[" + t.GenericFriendlyName();
							if (!string.IsNullOrEmpty(context.OriginalBuildKey.Name))
							{
								str += ", \"" + context.OriginalBuildKey.Name + "\"";
							}
							str += "]";
							Logger.FineTrace("Container {0}: Pop {1}, stack depth {2}", contIndex, str, stack.Count);
						}
					}
				}

				// BuildUpCompleted is held back until this container's resolve stack is empty, so
				// handlers only run once the whole object graph has been built. Clearing the set
				// keeps it from carrying entries into the next top-level resolve.
				if (stack.Count == 0)
				{
					_buildCompletedContexts.Clear();
					var events = _pendingBuildUpCompleted.ToList();
					_pendingBuildUpCompleted.Clear();
					// Events were queued innermost-first, since a dependency finishes before the
					// object that needs it. Walking the list backwards raises BuildUpCompleted for
					// the outermost object first and the deepest dependency last.
					for (int n = events.Count - 1; n >= 0; --n)
					{
						RaiseBuildUpCompletedEvent(this, events[n]);
					}
				}
			}
		}

		private Stack<BuildUpContext> TryGetStack(BuildUpContext context)
		{
			var container = ContainerFromBuilderContext(context);
			Stack<BuildUpContext> retStack;

			if (container != null)
			{
				if (!_resolveStackMap.TryGetValue(container.GetHashCode(), out retStack))
				{
					retStack = new Stack<BuildUpContext>();
				}
			}
			else
			{
				retStack = new Stack<BuildUpContext>();
			}

			return retStack;
		}

		private void RecoverFromException(BuildUpContext context, int recoverToStackDepth)
		{
			var stack = TryGetStack(context);
			Console.WriteLine(">>>> Recovering from stack depth {0} to {1}", stack.Count, recoverToStackDepth);
			while (stack.Count > recoverToStackDepth)
			{
				stack.Pop();
			}
		}

		/// <summary>
		/// Raise the preview resolve event.
		/// </summary>
		/// <param name="sender">The object causing the event to be raised.</param>
		/// <param name="args">The resolve event args describing the object.</param>
		private static void RaisePreviewResolveEvent(object sender, ResolveEventArgs args)
		{
			_PreviewResolveEvent.Publish(args);
		}

		private static void RaiseBuildUpCompletedEvent(object sender , ResolveEventArgs args)
		{
			_BuildUpCompletedEvent.Publish(args);
		}

		/// <summary>
		/// Performs disposal of this instance.
		/// </summary>
		public void Dispose()
		{
			// A repeat call does nothing. Unhooking the handlers stops the context from keeping
			// this extension alive.
			if (_disposed) return;

			_disposed = true;

			// Clean up
			if (Context != null)
			{
				Context.ChildContainerCreated -= new EventHandler<ChildContainerCreatedEventArgs>(Context_ChildContainerCreated);
				Context.RegisteringInstance -= new EventHandler<RegisterInstanceEventArgs>(Context_RegisteringInstance);
			}
		}

		class CATBuilderStrategy : BuilderStrategy
		{
			CATContainerExtension _parent;
			UnityBuildStage _stage;

			public CATBuilderStrategy(CATContainerExtension parent, UnityBuildStage stage)
			{
				_parent = parent;
				_stage = stage;
			}

			public override void PreBuildUp(ref BuilderContext context)
			{
				var buildUpContext = GetBuildUpContext(ref context, _stage == UnityBuildStage.Setup);
				_parent.OnBuilderStrategyPreBuildUp(buildUpContext, _stage);
				if (_stage == UnityBuildStage.Lifetime)
				{
					// Unity 5 recovers a failed build through the context's RequiresRecovery
					context.RequiresRecovery = new ExceptionRecoverer(_parent, buildUpContext,
						_parent.TryGetStack(buildUpContext).Count - 1, context.RequiresRecovery);
				}
			}
			public override void PostBuildUp(ref BuilderContext context)
			{
				_parent.OnBuilderStrategyPostBuildUp(GetBuildUpContext(ref context, false), _stage);
			}

			// A new build starts at the Setup stage; the later stages go on with the build on top of the stack
			BuildUpContext GetBuildUpContext(ref BuilderContext context, bool isNew)
			{
				var buildUpContext = new BuildUpContext(ref context);
				var stack = _parent.TryGetStack(buildUpContext);
				if (!isNew && stack.Count > 0)
				{
					// Later stages reuse the instance pushed at Setup, so the Lifetime mark and
					// the Setup post-build-up check in OnBuilderStrategyPostBuildUp find the same
					// object in _buildCompletedContexts.
					buildUpContext = stack.Peek();
				}
				buildUpContext.Existing = context.Existing;
				return buildUpContext;
			}
		}

		class ResolveTrackingEntry
		{
			public ResolveTrackingEntry(BuildUpContext context)
			{
				Context = context;
			}

			public BuildUpContext Context
			{
				get;
				set;
			}

			public bool BuildPerformed
			{
				get;
				set;
			}
		}

		class ExceptionRecoverer : SynchronizedLifetimeManager
		{
			CATContainerExtension _parent;
			BuildUpContext _context;
			int _recoverToStackDepth;
			SynchronizedLifetimeManager _innerRecovery;

			public ExceptionRecoverer(CATContainerExtension parent, 
				BuildUpContext context, int recoverToStackDepth, SynchronizedLifetimeManager innerRecovery)
			{
				_parent = parent;
				_context = context;
				_recoverToStackDepth = recoverToStackDepth;
				_innerRecovery = innerRecovery;
			}

			// Unity 5 calls Recover(), that is TryExit(), when the build fails
			protected override void TryExit()
			{
				// The recovery that was already on the context runs first, then this build's
				// entries are popped from the resolve stack.
				if (_innerRecovery != null)
				{
					_innerRecovery.Recover();
				}
				_parent.RecoverFromException(_context, _recoverToStackDepth);
			}

			protected override object SynchronizedGetValue(ILifetimeContainer container)
			{
				// Returning NoValue means this manager never supplies a cached instance. It only
				// exists to be called on failure.
				return NoValue;
			}

			protected override void SynchronizedSetValue(object newValue, ILifetimeContainer container)
			{
				// A value set through the recovery slot is stored as the build context's existing
				// object.
				_context.Existing = newValue;
			}

			protected override LifetimeManager OnCreateLifetimeManager()
			{
				return new ExceptionRecoverer(_parent, _context, _recoverToStackDepth, _innerRecovery);
			}
		}
	}

	/// <summary>
	/// Event args for events in the container extension.
	/// </summary>
	public class ResolveEventArgs : EventArgs
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="context">The build context for this object.</param>
		public ResolveEventArgs(BuildUpContext context, IUnityContainer container)
		{
			BuilderContext = context;
			Container = container;
		}

		/// <summary>
		/// Gets the build context of the instance being constructed.
		/// </summary>
		public BuildUpContext BuilderContext
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the container being extended.
		/// </summary>
		public IUnityContainer Container
		{
			get;
			private set;
		}
	}

	public class InstanceRegisteredEventArgs : RegisterInstanceEventArgs
	{
		public InstanceRegisteredEventArgs(IUnityContainer container, object instance, Type registeredType, string name, LifetimeManager ltm)
			: base(registeredType, instance, name, ltm)
		{
			Container = container;
		}

		public IUnityContainer Container
		{
			get;
			private set;
		}
	}
}
