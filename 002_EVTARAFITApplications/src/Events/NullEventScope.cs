/*
 * A no-op event scope: every lookup and registration returns a new inert event whose handlers are
 * never stored or called, and whose subscription tokens remove nothing. It has no parent and is
 * its own root.
 */
using System;

namespace EVTARA.FIT.Applications.Events
{
	/// <summary>
	/// Null Event Scope
	/// </summary>
	public class NullEventScope : IEventScope
	{
		/// <summary>
		/// A new instance per call, so two calls with the same name return different objects.
		/// </summary>
		public IEvent GetEvent(string name)
		{
			return new NullEvent();
		}
		public IEvent<T> GetEvent<T>(string name)
		{
			return new NullEvent<T>();
		}
		public IRaisableEvent GetRaisableEvent(string name)
		{
			return new NullEvent();
		}
		public IRaisableEvent<T> GetRaisableEvent<T>(String name)
		{
			return new NullEvent<T>();
		}
		/// <summary>
		/// Owner type is ignored, so registering one name twice with different owners does not
		/// throw.
		/// </summary>
		public IRaisableEvent Register(Type ownerType, string eventName)
		{
			return new NullEvent();
		}
		public IRaisableEvent<T> Register<T>(Type ownerType, string eventName)
		{
			return new NullEvent<T>();
		}

		public IEventScope Parent { get { return null; } }
		public IEventScope Root { get { return this; } }
	}


	internal class NullEvent : IEvent, IRaisableEvent
	{
		/// <summary>
		/// Declared for the interface but never raised here.
		/// </summary>
		public event Action<EVTARA.FIT.Applications.Events.CATEventArgs> EventRaised;

		/// <summary>
		/// The handler is dropped; the returned token's RemoveHandler does nothing.
		/// </summary>
		public IAddHandlerToken AddHandler(Action<CATEventArgs> handler)
		{
			return new NullAddHandlerToken();
		}
		public IAddHandlerToken AddHandler(Action<CATEventArgs> handler, SubscriptionPrecedence precedence)
		{
			return new NullAddHandlerToken();
		}
		public void RemoveHandler(Action<CATEventArgs> handler)
		{
			return;
		}
		public void RaiseEvent(CATEventArgs args)
		{
			return;
		}
	}
	internal class NullEvent<T> : IEvent<T>, IRaisableEvent<T>
	{
		public event Action<CATEventArgs<T>> EventRaised;

		public IAddHandlerToken AddHandler(Action<CATEventArgs<T>> handler)
		{
			return new NullAddHandlerToken();
		}
		public IAddHandlerToken AddHandler(Action<CATEventArgs<T>> handler, SubscriptionPrecedence precedence)
		{
			return new NullAddHandlerToken();
		}
		public void RemoveHandler(Action<CATEventArgs<T>> handler)
		{
			return;
		}
		public void RaiseEvent(CATEventArgs<T> args)
		{
			return;
		}
	}

	internal class NullAddHandlerToken : IAddHandlerToken
	{
		public void RemoveHandler()
		{
			return;
		}
	}
}
