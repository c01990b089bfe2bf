/*
 * Adds helper methods to the event interfaces: AddHandler overloads that accept a plain Action or
 * Action<T>, Register overloads that name events by an enum value, and RaiseEvent overloads that
 * build the args object and return it. Each AddHandler wraps the handler in a HandlerWrapper, a
 * DelegateReference that holds the handler only weakly. The wrapper is stored in the static
 * _wrappers list so that its own Handler delegate stays reachable. Whenever any wrapped handler is
 * invoked, it first calls PruneWrappers, which drops wrappers whose handler has been collected.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Applications.Events
{
    public static class EventExtensions
    {
        // We keep a strong reference to this since these subscription Ts
        // will be weak references
        static List<DelegateReference> _wrappers = new List<DelegateReference>();

        #region IEvent methods

        /// <summary>
        /// The event receives wrapper.Handler rather than the caller's delegate, so the handler's
        /// lifetime depends on the handler's own references, while the wrapper lives in _wrappers
        /// until pruned.
        /// </summary>
        public static IAddHandlerToken AddHandler( this IEvent e, Action handler )
        {
            HandlerWrapper wrapper = new HandlerWrapper( handler, PruneWrappers );
            _wrappers.Add( wrapper );
            return e.AddHandler( wrapper.Handler );
        }

        public static IAddHandlerToken AddHandler<T>( this IEvent<T> e, Action handler )
        {
            HandlerWrapper<T> wrapper = new HandlerWrapper<T>( handler, PruneWrappers );
            _wrappers.Add( wrapper );
            return e.AddHandler( wrapper.Handler );
        }

        public static IAddHandlerToken AddHandler<T>( this IEvent<T> e, Action<T> handler )
        {
            HandlerWrapper<T> wrapper = new HandlerWrapper<T>( handler, PruneWrappers );
            _wrappers.Add( wrapper );
            return e.AddHandler( wrapper.Handler );
        }

        #endregion

        #region IEventScope methods

        /// <summary>
        /// Uses the string from MiscUtils.FullName as the event name, so passing the same enum
        /// value to Register gives the same name each time.
        /// </summary>
        public static IRaisableEvent Register( this IEventScope svc, Type ownerType, Enum name )
        {
            return svc.Register( ownerType, MiscUtils.FullName( name ) );
        }

        public static IRaisableEvent<T> Register<T>( this IEventScope svc, Type ownerType, Enum name )
        {
            return svc.Register<T>( ownerType, MiscUtils.FullName( name ) );
        }

        #endregion

        #region IRaisableEvent methods

        /// <summary>
        /// Returns the args so the caller can check Handled after the handlers have run.
        /// </summary>
        public static CATEventArgs RaiseEvent( this IRaisableEvent e )
        {
            CATEventArgs args = new CATEventArgs();
            e.RaiseEvent( args );
            return args;
        }

        public static CATEventArgs RaiseEvent( this IRaisableEvent e, object source )
        {
            CATEventArgs args = new CATEventArgs( source );
            e.RaiseEvent( args );
            return args;
        }

        /// <summary>
        /// No source is given, so Source is null. Arg and OriginalArg both start as payload;
        /// handlers may replace Arg, and the returned object then shows the changed value.
        /// </summary>
        public static CATEventArgs<T> RaiseEvent<T>( this IRaisableEvent<T> e, T payload )
        {
            CATEventArgs<T> args = new CATEventArgs<T>( payload );
            e.RaiseEvent( args );
            return args;
        }

        public static CATEventArgs<T> RaiseEvent<T>( this IRaisableEvent<T> e, object source, T payload )
        {
            CATEventArgs<T> args = new CATEventArgs<T>( source, payload );
            e.RaiseEvent( args );
            return args;
        }

        #endregion

        /// <summary>
        /// Removes entries in place; the i-- after RemoveAt makes the next pass check the item that
        /// moved into slot i. Example: with Target null at indexes 1 and 2, index 1 is removed, i
        /// goes back to 1, and the former index 2 is checked there and removed too.
        /// </summary>
        static void PruneWrappers()
        {
            for( int i = 0; i < _wrappers.Count; i++ )
            {
                if( _wrappers[i].Target == null )
                {
                    _wrappers.RemoveAt( i );
                    i--;
                }
            }
        }

        class HandlerWrapper : DelegateReference
        {
            Action _onHandlerInvokedCallback;

            public readonly Action<CATEventArgs> Handler;

            /// <summary>
            /// Passing false gives a weak reference, so the wrapper alone does not keep the handler
            /// or its target alive.
            /// </summary>
            public HandlerWrapper( Action handler, Action onHandlerInvokedCallback )
                : base( handler, false )
            {
                _onHandlerInvokedCallback = onHandlerInvokedCallback;
                this.Handler = HandlerMethod;
            }

            private void HandlerMethod( CATEventArgs args )
            {
                _onHandlerInvokedCallback();

                // Target is null once the weakly held handler has been collected, and the call is
                // then skipped silently.
                var target = this.Target as Action;
                if( target != null )
                {
                    target();
                }
            }
        }

        class HandlerWrapper<T> : DelegateReference
        {
            Action _onHandlerInvokedCallback;
            /// <summary>
            /// Set by the constructor that was used, it selects whether HandlerMethod calls the
            /// handler as Action&lt;T&gt; or as a parameterless Action.
            /// </summary>
            bool _genericAction;

            public readonly Action<CATEventArgs<T>> Handler;

            public HandlerWrapper( Action<T> handler, Action onHandlerInvokedCallback )
                : base( handler, false )
            {
                _onHandlerInvokedCallback = onHandlerInvokedCallback;
                _genericAction = true;
                this.Handler = HandlerMethod;
            }

            public HandlerWrapper( Action handler, Action onHandlerInvokedCallback )
                : base( handler, false )
            {
                _onHandlerInvokedCallback = onHandlerInvokedCallback;
                _genericAction = false;
                this.Handler = HandlerMethod;
            }

            private void HandlerMethod( CATEventArgs<T> args )
            {
                _onHandlerInvokedCallback();

                if( _genericAction )
                {
                    var target = this.Target as Action<T>;
                    if( target != null )
                    {
                        // Passes args.Arg, the current payload, which an earlier handler may have
                        // changed from OriginalArg.
                        target( args.Arg );
                    }
                }
                else
                {
                    var target = this.Target as Action;
                    if( target != null )
                    {
                        target();
                    }
                }
            }
        }
    }
}
