/*
 * Declares how to check whether a call must be marshalled and how to run a delegate: synchronously
 * (with or without a timeout), asynchronously, after a delay, or through a dispatcher's
 * begin-invoke. Implementations choose the target thread.
 */
namespace EVTARA.FIT.DotNetCommons.Threading
{
    using System;

    /// <summary>
    /// Interface that proxies Gui-thread-related calls such as Control.Invoke
    /// </summary>
    public interface IThreadMarshaller
    {
        bool IsInvokeRequired();

        object Invoke(Delegate del, TimeSpan timeOut, params object[] args);

        object Invoke(Delegate del, params object[] args);

        void InvokeAsync(Delegate del, params object[] args);

        void DelayInvoke(Action del, TimeSpan delay);

        void DispatcherBeginInvoke(Delegate del, params object[] args);

    }
}
