using System;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Applications.Events
{
	/// <summary>
	/// Base of the event scopes: makes each event on first use and keeps it in the store the derived scope provides.
	/// </summary>
	public abstract class EventContainer : IEventScope
	{
		protected ILoggerFactory _loggerFactory;

		protected EventContainer(ILoggerFactory loggerFactory)
		{
			_loggerFactory = loggerFactory;
		}

		protected abstract bool ContainsEvent(Type t, String name);
		protected abstract object RetrieveEvent(Type t, String name);
		protected abstract void StoreEvent(IEvent evt, String name);
		protected abstract void StoreEvent<T>(IEvent<T> evt, String name);

		public abstract IEventScope Parent { get; }

		public IEventScope Root
		{
			get { return Parent == null ? this : Parent.Root; }
		}

		public IEvent GetEvent(String name)
		{
			if (ContainsEvent(null, name))
			{
				return (IEvent)RetrieveEvent(null, name);
			}
			IEvent evt = new Event(_loggerFactory.CreateLogger(name), name);
			StoreEvent(evt, name);
			return evt;
		}

		public IEvent<T> GetEvent<T>(String name)
		{
			if (ContainsEvent(typeof(T), name))
			{
				return (IEvent<T>)RetrieveEvent(typeof(T), name);
			}
			IEvent<T> evt = new Event<T>(_loggerFactory.CreateLogger(name), name);
			StoreEvent(evt, name);
			return evt;
		}

		// An event that a type has registered is raised by that type only
		public IRaisableEvent GetRaisableEvent(String name)
		{
			var evt = (Event)GetEvent(name);
			return evt.HasOwnerType ? null : evt;
		}

		public IRaisableEvent<T> GetRaisableEvent<T>(String name)
		{
			var evt = (Event<T>)GetEvent<T>(name);
			return evt.HasOwnerType ? null : evt;
		}

		// SetOwnerType throws when another type owns the event
		public IRaisableEvent Register(Type ownerType, String eventName)
		{
			var evt = (Event)GetEvent(eventName);
			evt.SetOwnerType(ownerType);
			return evt;
		}

		public IRaisableEvent<T> Register<T>(Type ownerType, String eventName)
		{
			var evt = (Event<T>)GetEvent<T>(eventName);
			evt.SetOwnerType(ownerType);
			return evt;
		}
	}
}
