/*
 * Declares a named event registry arranged as a tree through Parent and Root. DispatchedCommand
 * asks the container's scope for its CommandException event by name.
 */
using System;

namespace EVTARA.FIT.Applications.Events
{
    public interface IEventScope
    {
        IEvent GetEvent(string name);
        IEvent<T> GetEvent<T>(string name);

        IRaisableEvent GetRaisableEvent(string name);
        IRaisableEvent<T> GetRaisableEvent<T>(string name);

        IRaisableEvent Register(Type ownerType, string eventName);
        IRaisableEvent <T> Register<T>(Type ownerType, string eventName);

        IEventScope Parent { get; }
        IEventScope Root { get; }
    }
}
