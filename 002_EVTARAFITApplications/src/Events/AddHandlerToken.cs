using System;
using System.Linq;
using Microsoft.Practices.Prism.Events;

namespace EVTARA.FIT.Applications.Events
{
    public class AddHandlerToken : IAddHandlerToken
    {
        private SubscriptionToken _token;
        private object _keepAliveReference;

        public AddHandlerToken( SubscriptionToken token, object keepAliveReference )
        {
            _token = token;
            _keepAliveReference = keepAliveReference;
        }

        public void RemoveHandler()
        {
            _token.Dispose();
        }

        public static AddHandlerToken Create( SubscriptionToken subscriptionToken, Delegate handler )
        {
            object keepAliveReference = null;

            // Check if the delegate was a lambda expression as either an expression or a block:
            //
            // eventXyz.AddHandler( args => DoSomething() );
            // or
            // eventXyz.AddHandler( args => { DoSomething(); } );
            //
            if( handler.Target != null )
            {
                var attrs = handler.Target.GetType().GetCustomAttributes(true);

                if( attrs.Where( o => o is System.Runtime.CompilerServices.CompilerGeneratedAttribute ).FirstOrDefault() != null )
                {
                    // Set a strong reference to the target of the delegate (the lambda)
                    keepAliveReference = handler.Target;
                }
            }

            return new AddHandlerToken( subscriptionToken, keepAliveReference );
        }
    }
}
