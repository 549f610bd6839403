/*
 * Checks WeakEventManager as an observable would hold it: registering observers for every event or
 * for named events, Invoke, removing by name or entirely, the Enabled switch, and dropping a list
 * once its only handler's target is collected. Observable wraps each observer's Notification
 * method in an ObserverNotificationHandler and forwards calls to the manager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using OblaVo.Observer;
using Xunit;

namespace OblaVo.Observer.Tests
{
    public class WeakEventManagerTests
    {
        /// <summary>
        /// Logs each event name in order and keeps the last sender, so the assertions can check
        /// both order and source.
        /// </summary>
        class Observer : IObserver
        {
            public readonly List<string> Received = new List<string>();
            public IObservable LastSender;

            public void Notification(IObservable sender, ObserverEventArgs e)
            {
                Received.Add(e.Name);
                LastSender = sender;
            }
        }

        class Observable : IObservable
        {
            public readonly WeakEventManager EventManager = new WeakEventManager();

            public void Register(IObserver observer) { EventManager.Add(new ObserverNotificationHandler(observer.Notification)); }
            public void Register(IObserver observer, params string[] eventNames) { EventManager.Add(new ObserverNotificationHandler(observer.Notification), eventNames); }
            /// <summary>
            /// Unregister builds a new delegate rather than reusing the one that was added; it
            /// matches only because .NET delegates compare equal by target and method.
            /// </summary>
            public void Unregister(IObserver observer) { EventManager.Remove(new ObserverNotificationHandler(observer.Notification)); }
            public void Unregister(IObserver observer, params string[] eventNames) { EventManager.Remove(new ObserverNotificationHandler(observer.Notification), eventNames); }
            /// <summary>
            /// ContainsObserver passes the observer itself, not a delegate, to Contains.
            /// </summary>
            public bool ContainsObserver(IObserver observer) { return EventManager.Contains(observer); }
            public bool ContainsObserver(IObserver observer, string eventName) { return EventManager.Contains(observer, eventName); }

            /// <summary>
            /// The event name is passed separately from the arguments; Invoke uses it to pick the
            /// named list as well as the all-events list.
            /// </summary>
            public void Notify(string name) { var e = new ObserverEventArgs(name); EventManager.Invoke(e.Name, this, e); }
        }

        public WeakEventManagerTests()
        {
            Collector.Start();
        }

        [Fact]
        public void InvokeReachesObserversRegisteredForTheEventOrForAll()
        {
            var observable = new Observable();
            var all = new Observer();
            var named = new Observer();
            observable.Register(all);
            observable.Register(named, "Name");

            observable.Notify("Name");
            // "IsDirty" has no named observers, so only all receives it.
            observable.Notify("IsDirty");

            Assert.Equal(new[] { "Name", "IsDirty" }, all.Received.ToArray());
            Assert.Equal(new[] { "Name" }, named.Received.ToArray());
            Assert.Same(observable, named.LastSender);
            Assert.True(observable.ContainsObserver(all));
            Assert.True(observable.ContainsObserver(named, "Name"));
            // all is not counted for "Name"; only the observer registered by that name is, giving
            // 1.
            Assert.Equal(1, observable.EventManager.GetReferenceCount("Name"));
        }

        [Fact]
        public void UnregisteredAndDisabledObserversAreNotNotified()
        {
            var observable = new Observable();
            var observer = new Observer();
            observable.Register(observer, "Name", "IsDirty");

            // Removing "Name" keeps the "IsDirty" registration, so only the second notify arrives.
            observable.Unregister(observer, "Name");
            observable.Notify("Name");
            observable.Notify("IsDirty");
            Assert.Equal(new[] { "IsDirty" }, observer.Received.ToArray());

            // While Enabled is false, Invoke delivers nothing, so Received stays at its one entry.
            observable.EventManager.Enabled = false;
            observable.Notify("IsDirty");
            Assert.Single(observer.Received);

            // Unregistering without names also removes the remaining "IsDirty" entry, which leaves
            // the manager with a Count of 0.
            observable.Unregister(observer);
            Assert.False(observable.ContainsObserver(observer, "IsDirty"));
            Assert.Equal(0, observable.EventManager.Count);
        }

        /// <summary>
        /// NoInlining and the separate thread leave the new Observer with no stack reference, so
        /// only the manager's handler refers to it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void AddOneThatNothingKeeps(WeakEventManager manager)
        {
            manager.Add(new ObserverNotificationHandler(new Observer().Notification), "Name");
        }

        [Fact]
        public void TheCollectorDropsTheEmptiedListOfAManagerMadeWithTheEnabledFlag()
        {
            // The manager is built with the flag set; the test expects the collector to remove its
            // list once the handler's target is collected.
            var manager = new WeakEventManager(true);
            var thread = new Thread(() => AddOneThatNothingKeeps(manager));
            thread.Start();
            thread.Join();
            // One named list exists ("Name") before any collection.
            Assert.Equal(1, manager.Count);

            var watch = Stopwatch.StartNew();
            // Forces collections and finalizers, giving the collector 200 ms each pass; the 30
            // second limit lets the assert fail instead of hanging.
            while (manager.Count > 0 && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Thread.Sleep(200);
            }

            Assert.Equal(0, manager.Count);
        }
    }
}
