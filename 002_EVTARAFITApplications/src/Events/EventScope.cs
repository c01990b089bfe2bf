using System;
using EVTARA.FIT.Logging;
using System.Windows.Threading;

namespace EVTARA.FIT.Applications.Events
{

	/// <summary>
	/// An implementation of publication/subscription, useful for event aggregation. Ideally, create events through services.
	/// </summary>
	[Obsolete("Use DictionaryEventScope")]
	public class EventScope : IEventScope
	{

		#region Protecteds

		/// <summary>
		/// Logger
		/// </summary>
		protected ILoggerFactory _loggerFactory;
		protected System.Collections.Generic.IDictionary<Int32, Object> _dictionary = new System.Collections.Generic.Dictionary<Int32, Object>();

		#endregion Protecteds


		#region Ctor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="loggerFactory">Logger factory</param>
		public EventScope(ILoggerFactory loggerFactory)
		{
			// Extract
			_loggerFactory = loggerFactory;
		}

		#endregion Ctor


		#region IEventService Membs

		/// <summary>
		/// GetEvent
		/// </summary>
		/// <param name="name">The Event's name</param>
		/// <returns></returns>
		public IEvent GetEvent(String name)
		{
			// Cache
			var h = name.GetHashCode();
			// Return the instance
			IEvent evt = null;
			if (!_dictionary.ContainsKey(h))
			{
				evt = new EVTARA.FIT.Applications.Events.Event(_loggerFactory.CreateLogger(name), name);
				_dictionary[h] = evt;
			}
			else
			{
				evt = (IEvent)_dictionary[h];
			}
			// Done
			return evt;

		}

		/// <summary>
		/// GetEvent
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="name"></param>
		/// <returns></returns>
		public IEvent<T> GetEvent<T>(String name)
		{
			// Cache
			var h = GetHashCode(typeof(T), name);
			// Return the instance
			IEvent<T> evt = null;
			if (!_dictionary.ContainsKey(h))
			{
				evt = new EVTARA.FIT.Applications.Events.Event<T>(_loggerFactory.CreateLogger(name), name);
				_dictionary[h] = evt;
			}
			else
			{
				evt = (IEvent<T>)_dictionary[h];
			}
			// Done
			return evt;
		}

		/// <summary>
		/// Alt to GetEvent(or rather Register): resolves event only if it's registered yet.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public IRaisableEvent GetRaisableEvent(String name)
		{
			// Extract
			var @event = (IRaisableEvent)GetEvent(name);
			// Validate
			if (@event is Event && ((Event)@event).HasOwnerType)
			{
				@event = null;
			}
			// Done
			return @event;
		}

		/// <summary>
		/// Alt to GetEvent(or rather Register): resolves event only if it's registered yet.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public IRaisableEvent<T> GetRaisableEvent<T>(String name)
		{
			// Extract
			var @event = (IRaisableEvent<T>)GetEvent<T>(name);
			// Validate
			if (@event is Event<T> && ((Event<T>)@event).HasOwnerType)
			{
				@event = null;
			}
			// Done
			return @event;
		}

		/// <summary>
		/// This API registers the event in the EventScope. 
		/// An event can be registered with a Type owner, after which – 
		/// ownership cannot be established for it, again.
		/// 
		/// An event could be registered without an owner type, to maintain
		/// normal functionality.
		/// </summary>
		/// <param name="ownerType"></param>
		/// <param name="eventName"></param>
		/// <returns></returns>
		public IRaisableEvent Register(Type ownerType, String eventName)
		{
			// Extract
			Event evt = (Event)GetEvent(eventName);
			// Validate
			if (ownerType != evt.OwnerType && evt.HasOwnerType)
			{
				throw new System.InvalidOperationException(String.Format("The event \"{0}\" is already owned by another type.", ownerType));
			}
			// Register!!
			evt.SetOwnerType(ownerType);
			// Done
			return evt;
		}

		/// <summary>
		/// Refer Register above.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="ownerType"></param>
		/// <param name="eventName"></param>
		/// <returns></returns>
		public IRaisableEvent<T> Register<T>(Type ownerType, String eventName)
		{
			// Extract
			Event<T> evt = (Event<T>)GetEvent<T>(eventName);
			// Validate
			if (ownerType != evt.OwnerType && evt.HasOwnerType)
			{
				throw new System.InvalidOperationException(String.Format("The event \"{0}\" is already owned by another type.", ownerType));
			}
			// Register!!
			evt.SetOwnerType(ownerType);
			// Done
			return evt;
		}

		/// <summary>
		/// Does the same as String.GetHashCode() but adds a set of other chars
		/// to accomodate for the typeof(T) piece of generic name
		/// </summary>
		/// <param name="t"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		protected static Int32 GetHashCode(Type t, String name)
		{
			// Calculate
			return (t.GetHashCode() ^ name.GetHashCode());
		}

		public IEventScope Parent { get { return null; } }
		public IEventScope Root { get { return this; } }
		#endregion IEventService Membs

	}
}
