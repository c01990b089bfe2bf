/*
 * Generic shortcuts for IAutoResolver.Register that pass the type parameters on as Type arguments.
 * Without an explicit lifetime, registrations use AutoResolverLifetimeType.ContainterControlled.
 */
using EVTARA.FIT.Applications.Unity;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Applications
{
    public static class ResolverExtension
    {
        public static void Register<TFrom, TTo>(this IAutoResolver resolver)
        {
            resolver.Register(typeof(TFrom), typeof(TTo), AutoResolverLifetimeType.ContainterControlled);
        }

        /// <summary>
        /// This overload lets the caller choose a different lifetime.
        /// </summary>
        public static void Register<TFrom, TTo>(this IAutoResolver resolver, AutoResolverLifetimeType lifetimeType)
        {
            resolver.Register(typeof(TFrom), typeof(TTo), lifetimeType);
        }
    }
}
