/*
 * Two event stores behind EventContainer. One keys events in a dictionary by a hash of type
 * argument and name. The other registers them as named instances in a Unity container and resolves
 * them by their IEvent or IEvent<T> interface type. Each supplies the contains, retrieve and store
 * steps; only the Unity scope has a parent, found by resolving an IEventScope from the container's
 * parent.
 */
using System;
using Unity;
using System.Collections.Generic;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Applications.Events
{
	public class DictionaryEventScope : EventContainer
	{
		/// <summary>
		/// Keys are the Int32 values from GetHashCode below; the type and name themselves are not
		/// kept.
		/// </summary>
		protected System.Collections.Generic.IDictionary<Int32, Object> _dictionary = new System.Collections.Generic.Dictionary<Int32, Object>();

		public DictionaryEventScope(ILoggerFactory loggerFactory) : base(loggerFactory)
		{
		}

		protected override bool ContainsEvent(Type t, String name)
		{
			var h = GetHashCode(t, name);
			return _dictionary.ContainsKey(h);
		}

		protected override object RetrieveEvent(Type t, String name)
		{
			var h = GetHashCode(t, name);
			return _dictionary[h];
		}

		protected override void StoreEvent(IEvent evt, String name)
		{
			// Untyped events use a null type, giving the bare name hash, which matches
			// ContainsEvent and RetrieveEvent when they are called with a null type.
			var h = GetHashCode(null, name);
			_dictionary[h] = evt;
		}

		protected override void StoreEvent<T>(IEvent<T> evt, String name)
		{
			var h = GetHashCode(typeof(T), name);
			_dictionary[h] = evt;
		}

		public override IEventScope Parent { get { return null; } }


		/// <summary>
		/// Example: type T with name "Saved" gives T's hash XOR the name's hash; with a null type
		/// the name's hash alone is used. A null name throws.
		/// </summary>
		protected static Int32 GetHashCode(Type t, String name)
		{
			// Here just in case anyone access directly
			if (t != null)
			{
				// Calculate
				return (t.GetHashCode() ^ name.GetHashCode());
			}
			else
			{
				// Calculate
				return (name.GetHashCode());
			}
		}

	}

	public class UnityEventScope : EventContainer
	{
		protected IUnityContainer _container;

		#region Ctor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="container"></param>
		public UnityEventScope(IUnityContainer container, ILoggerFactory loggerFactory) : base(loggerFactory)
		{
			// Extract
			_container = container;
		}

		#endregion Ctor


		protected override bool ContainsEvent(Type t, String name)
		{
			Type m = typeof(IEvent);
			if (t != null)
			{
				// Builds the closed IEvent<t> interface type, so typed events are looked up under
				// it with the given name.
				m = typeof(IEvent<>).GetGenericTypeDefinition().MakeGenericType(new[] { t });
			}
			return _container.IsRegistered(m, name);
		}

		protected override object RetrieveEvent(Type t, String name)
		{
			Type m = typeof(IEvent);
			if (t != null)
			{
				m = typeof(IEvent<>).GetGenericTypeDefinition().MakeGenericType(new[] { t });
			}
			return _container.Resolve(m, name);
		}

		protected override void StoreEvent(IEvent evt, String name)
		{
			// The generic RegisterInstance infers IEvent here, the same type ContainsEvent and
			// RetrieveEvent use for a null type.
			_container.RegisterInstance(name, evt);
		}

		protected override void StoreEvent<T>(IEvent<T> evt, string name)
		{
			_container.RegisterInstance(name, evt);
		}

		public override IEventScope Parent
		{
			get
			{
				// Checks registration first, so a parent without an IEventScope yields null
				// instead of a Resolve call.
				if (_container.Parent != null && _container.Parent.IsRegistered<IEventScope>())
				{
					return _container.Parent.Resolve<IEventScope>();
				}
				else
				{
					return null;
				}
			}
		}

	}

}
