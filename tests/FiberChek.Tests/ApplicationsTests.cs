/*
 * Tests for the application framework, each driving one piece through its public calls: commands
 * gated by a stack of CanExecute values, a queued worker marshaller, named events raised by
 * precedence, a two-way binder over a nested property path, and a Unity container extension
 * feeding an auto resolver. The first four tests build all their own objects. The last one also
 * touches process-wide state: the static BuildUpCompleted event, the static ProbeHelper.Built
 * counter and the marshaller returned by ThreadMarshallerService.
 */
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Unity;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace FiberChek.Tests
{
    public class ApplicationsTests
    {
        // Commands run on the dispatcher's thread, and only while CanExecute holds when they are dispatched.
        [Fact]
        public void CommandRunsOnTheDispatcherOnlyWhileItCanExecute()
        {
            var runs = new List<int>();
            // Holds the managed thread id of the most recent run, so the final assertion checks
            // where the last run happened.
            int thread = 0;
            var command = new CATActionCommand<int>(this, "Add", n => { runs.Add(n); thread = Thread.CurrentThread.ManagedThreadId; }, null);
            var requester = new object();

            // The value is pushed under requester, and popping with that same requester is what
            // makes CanExecute true again.
            command.PushCanExecuteValue(requester, false, ChainingFunctions.AND);
            Assert.False(command.CanExecute);
            // Dispatched while CanExecute is false, so 1 never reaches runs.
            command.Execute(1);
            command.PopCanExecuteValues(requester);
            Assert.True(command.CanExecute);
            command.Execute(2);
            command.ExecuteNow(3);

            // Both 2 and 3 are expected to be recorded, in that order, by the time ExecuteNow has
            // returned.
            Assert.Equal(new[] { 2, 3 }, runs);
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, thread);
        }

        // Device arrivals are queued on a worker marshaller; one that throws must not stop the ones after it.
        [Fact]
        public void WorkerMarshallerKeepsRunningAfterAQueuedDelegateThrows()
        {
            var marshaller = new ThreadProcQueueThreadMarshaller("Arrivals");
            bool ran = false;
            // Queued without waiting; the exception is thrown on the marshaller's own thread, not
            // here.
            marshaller.InvokeAsync((Action)(() => { throw new InvalidOperationException("broken"); }));
            // Waits up to five seconds, so ran being true shows that the marshaller still runs
            // work queued after the throwing delegate.
            marshaller.Invoke((Action)(() => ran = true), TimeSpan.FromSeconds(5));
            Assert.True(ran);
        }

        // Higher precedences hear an event first; a handler that marks it handled stops the lower ones.
        [Fact]
        public void EventGoesByPrecedenceUntilHandled()
        {
            var scope = new DictionaryEventScope(new NullLoggerFactory());
            var heard = new List<string>();
            // The raisable handle and the handles from GetEvent share the name "Setup", so
            // handlers added through either one hear RaiseEvent.
            IRaisableEvent<string> evt = scope.GetRaisableEvent<string>("Setup");
            scope.GetEvent<string>("Setup").AddHandler(e => heard.Add("low " + e.Arg), SubscriptionPrecedence.Low);
            // Added with the default precedence, which the expected order places between First and
            // Low; it marks only the "stop" event handled.
            scope.GetEvent<string>("Setup").AddHandler(e => { heard.Add("normal " + e.Arg); e.Handled = e.Arg == "stop"; });
            IAddHandlerToken first = evt.AddHandler(e => heard.Add("first " + e.Arg), SubscriptionPrecedence.First);

            evt.RaiseEvent("go");
            Assert.True(evt.RaiseEvent("stop").Handled);
            first.RemoveHandler();
            evt.RaiseEvent("again");

            // Traced: "go" reaches all three handlers, "stop" ends after the normal handler
            // because it is handled, and "again" no longer reaches the removed First handler.
            Assert.Equal(new[] { "first go", "normal go", "low go", "first stop", "normal stop", "normal again", "low again" }, heard);
        }

        /// <summary>
        /// Raises PropertyChanged with the property's name on every set, even when the value is
        /// unchanged.
        /// </summary>
        class Node : INotifyPropertyChanged
        {
            string _text;
            Node _child;
            public event PropertyChangedEventHandler PropertyChanged;
            public string Text { get { return _text; } set { _text = value; Changed("Text"); } }
            public Node Child { get { return _child; } set { _child = value; Changed("Child"); } }
            void Changed(string name) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)); }
        }

        // A two-way binding to a nested path follows both sides, and the path's new object when a link changes.
        [Fact]
        public void PropertyBinderKeepsBothSidesOfANestedPathEqual()
        {
            var model = new Node { Child = new Node { Text = "a" } };
            var view = new Node();
            using (new PropertyBinder(model, "Child.Text", view, "Text", PropertyBinderMode.TwoWay))
            {
                // The binder copies the model's value to the view as soon as it is constructed.
                Assert.Equal("a", view.Text);
                view.Text = "b";
                Assert.Equal("b", model.Child.Text);
                model.Child = new Node { Text = "c" };
                Assert.Equal("c", view.Text);
                model.Child.Text = "d";
                Assert.Equal("d", view.Text);
            }
        }

        public interface IProbe { }
        public class Probe : IProbe { }
        public class OtherProbe : IProbe { }
        public class ProbeHelper
        {
            /// <summary>
            /// Static, so it counts constructions for the whole process and not only for this test.
            /// </summary>
            public static int Built;
            public ProbeHelper() { Built++; }
            [AutoResolverDependency]
            public IProbe Probe { get; set; }
        }
        public class Faulty
        {
            public Faulty() { throw new InvalidOperationException("broken"); }
        }

        // The auto resolver builds a container-controlled helper once for every built object it is registered for,
        // and a constructor that throws inside TryResolve leaves the container's build stack as it was.
        [Fact]
        public void AutoResolverFollowsBuildUpsAndRecoversFromAFailedBuild()
        {
            var container = new UnityContainer();
            container.AddExtension(new CATContainerExtension());
            var resolver = new AutoResolver(container);
            resolver.Register(typeof(IProbe), typeof(ProbeHelper), AutoResolverLifetimeType.ContainterControlled);
            var built = new List<object>();
            // BuildUpCompleted is static, so events are filtered to this test's container.
            Action<EVTARA.FIT.Applications.Unity.ResolveEventArgs> onBuilt = e => { if (e.Container == container) built.Add(e.BuilderContext.Existing); };
            CATContainerExtension.BuildUpCompleted += onBuilt;
            container.RegisterType<Probe>(new ContainerControlledLifetimeManager());
            // Invoking an empty action on the shared marshaller serves as a barrier: work the
            // resolver queued earlier has run by the time it returns.
            Action waitForAutoResolve = () => ThreadMarshallerService.GetThreadMarshaller().Invoke(new Action(() => { }));

            var probe = container.Resolve<Probe>();
            // Container-controlled lifetime, so the second Resolve returns the first instance.
            Assert.Same(probe, container.Resolve<Probe>());
            waitForAutoResolve();
            var helper = container.Resolve<ProbeHelper>();
            Assert.Same(probe, helper.Probe);

            // TryResolve returns null instead of passing on the constructor's exception.
            Assert.Null(container.TryResolve<Faulty>());
            Assert.False(CATContainerExtension.IsResolving(container, typeof(Faulty), null));
            // OtherProbe is never registered, yet once it is built the helper's Probe is expected
            // to point to it.
            var other = container.Resolve<OtherProbe>();
            waitForAutoResolve();

            Assert.Same(other, helper.Probe);
            Assert.Equal(1, ProbeHelper.Built);
            Assert.Contains(other, built);
            // probe was resolved twice but is expected in built only once, which means the cached
            // second Resolve raised no BuildUpCompleted.
            Assert.Single(built.FindAll(o => o == probe));
            CATContainerExtension.BuildUpCompleted -= onBuilt;
            // Keeps resolver reachable until the end, so the garbage collector cannot reclaim it
            // while the test still depends on it.
            GC.KeepAlive(resolver);
        }
    }
}
