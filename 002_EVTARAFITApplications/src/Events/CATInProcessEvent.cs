using System;

namespace EVTARA.FIT.Applications.Events
{
    public interface IAddHandlerToken
    {
        void RemoveHandler();
    }

    /// <summary>
    /// The priority at which events are dispatched.
    /// </summary>
    public enum SubscriptionPrecedence
    {
        /// <summary>
        /// The lowest dispatch priority.
        /// </summary>
        Low,
        /// <summary>
        /// A medium lower dispatch priority.
        /// </summary>
        Medium,
        /// <summary>
        /// After the Normal subscribers such as the microscope selector.
        /// </summary>
        AfterMicroscopeSelector,
        /// <summary>
        /// A normal dispatch priority.
        /// </summary>
        Normal,
        /// <summary>
        /// A medium higher dispatch priority.
        /// </summary>
        MediumHigh,
        /// <summary>
        /// The highest dispatch priority.
        /// </summary>
        High,
        /// <summary>
        /// Before all others.
        /// </summary>
        First
    };

    public interface IEvent
    {
        event Action<CATEventArgs> EventRaised;
        IAddHandlerToken AddHandler(Action<CATEventArgs> handler);
        IAddHandlerToken AddHandler(Action<CATEventArgs> handler, SubscriptionPrecedence precedence);
        void RemoveHandler(Action<CATEventArgs> handler);
    }

    public interface IEvent<T>
    {
        event Action<CATEventArgs<T>> EventRaised;
        IAddHandlerToken AddHandler(Action<CATEventArgs<T>> handler);
        IAddHandlerToken AddHandler(Action<CATEventArgs<T>> handler, SubscriptionPrecedence precedence);
        void RemoveHandler(Action<CATEventArgs<T>> handler);
    }

    public interface IRaisableEvent : IEvent
    {
        void RaiseEvent(CATEventArgs args);
    }

    public interface IRaisableEvent<T> : IEvent<T>
    {
        void RaiseEvent(CATEventArgs<T> args);
    }
}
