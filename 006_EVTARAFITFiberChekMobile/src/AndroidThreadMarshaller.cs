using System;
using Android.OS;
using EVTARA.FIT.DotNetCommons.Threading;

namespace EVTARA.FIT.FiberChek.Mobile
{
    /// <summary>
    /// The marshaller of the app's UI thread: work handed to it runs on the main looper. Initialize makes it the one
    /// that ThreadMarshallerService hands out, so bindings set their views on the UI thread.
    /// </summary>
    public class AndroidThreadMarshaller : ThreadProcQueueThreadMarshaller
    {
        readonly Handler _handler = new Handler(Looper.MainLooper);

        public static void Initialize()
        {
            ThreadMarshallerService.SetThreadMarshaller(new AndroidThreadMarshaller());
        }

        public override bool IsInvokeRequired()
        {
            return !MainThread.IsCurrent;
        }

        protected override void Post(Action action)
        {
            _handler.Post(action);
        }
    }
}
