/*
 * Untyped event whose handlers receive a plain CATEventArgs, optionally limited so that only one
 * owning type may raise it. Handlers go through Subscribe and come back wrapped in an
 * AddHandlerToken that keeps lambda targets alive. RaiseEvent runs the ownership guard, then calls
 * Publish between two trace lines. Before SetOwnerType is called, the guard is skipped and anyone
 * may raise the event.
 */
using System;
using System.Diagnostics;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Applications.Events
{
    public class Event : CATEvent<CATEventArgs>, IRaisableEvent
    {
        protected Type _ownerType;
        // _name is for logging and debugging purposes ONLY and is no longer used as a hash key
        protected string _name;
        /// <summary>
        /// The parameterless constructor keeps this NullLogger default.
        /// </summary>
        protected ILogger Logger = new NullLogger();

        public Event()
        {
        }

        public Event(ILogger logger, string name)
        {
            // Only this constructor registers the instance with ReferenceCounter; the
            // parameterless one does not.
            ReferenceCounter.AddReference(this);
            Logger = logger;
            _name = name.Replace("EventIDs.", "");
        }

        public event Action<CATEventArgs> EventRaised
        {
            add { AddHandler(value); }
            remove { RemoveHandler(value); }
        }

        public IAddHandlerToken AddHandler(Action<CATEventArgs> handler)
        {
            // AddHandlerToken.Create holds a strong reference to a compiler-generated lambda
            // target, so an inline lambda is not lost while subscribed.
            return AddHandlerToken.Create( Subscribe(handler), handler );
        }

        public IAddHandlerToken AddHandler(Action<CATEventArgs> handler, SubscriptionPrecedence precedence)
        {
            return AddHandlerToken.Create(Subscribe(handler, precedence), handler);
        }

        public void RemoveHandler(Action<CATEventArgs> handler)
        {
            Unsubscribe(handler);
        }

        public void RaiseEvent(CATEventArgs args)
        {
            GuardRaiseEvent();
            Logger.Trace( "Event \"{0}\" Raising...", _name );
            Publish( args );
            Logger.Trace( "Event \"{0}\" Raising Finished.", _name );
        }

        protected virtual void GuardRaiseEvent()
        {
            if( _ownerType != null )
            {
                // Frame 2 skips this method and RaiseEvent, landing on the code that asked to
                // raise the event.
                Type callingType = new StackTrace().GetFrame( 2 ).GetMethod().DeclaringType;
                // A call made from inside a lambda or iterator reports a nested generated class,
                // so the loop climbs to the enclosing real type.
                while( callingType != null && callingType.IsNested && callingType.IsDefined( typeof( System.Runtime.CompilerServices.CompilerGeneratedAttribute ), false ) )
                {
                    callingType = callingType.DeclaringType;
                }

                // We access raise events from Foo.EventRaiser (for CAT) and Foo (in CAT.Droid),
                // so we can't require the types to match
                if( !_ownerType.IsAssignableFrom( callingType ) && !callingType.IsAssignableFrom( _ownerType ) )
                {
                    throw new InvalidOperationException( "The calling type does not own this Event and therefore cannot raise it." );
                }
            }
        }

        public void SetOwnerType( Type t )
        {
            if( _ownerType == t )
            {
                return;
            }

            if( _ownerType == null )
            {
                _ownerType = t;
                return;
            }

            // A different type cannot take over an owned event; repeating the current owner is a
            // no-op.
            throw new InvalidOperationException( "This Event is already owned by another type." );
        }

        public bool HasOwnerType
        {
            get
            {
                return _ownerType != null;
            }
        }

        public Type OwnerType
        {
            get
            {
                return _ownerType;
            }
        }
    }
}
