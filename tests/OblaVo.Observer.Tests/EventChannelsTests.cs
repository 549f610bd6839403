/*
 * Checks the static EventChannels hub end to end: subscribing to a channel for every event or only
 * for named events, publishing to it, unsubscribing, clearing, delivery through a
 * SynchronizationContext, and the background collector dropping channels whose subscribers are
 * gone. All tests share one static channel table, so each test uses channel names that no other
 * test uses. Tests in one class run one after another, so ClearChannels in one test cannot remove
 * another test's channels while that test runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using OblaVo.Observer;
using Xunit;

namespace OblaVo.Observer.Tests
{
    /// <summary>The channels are static, so every test of them is in this one class and none run at once.</summary>
    public class EventChannelsTests
    {
        /// <summary>
        /// Empty on purpose: only its identity matters, and the first test checks it with
        /// Assert.Same against the sender that reaches the subscriber.
        /// </summary>
        class Publisher : IPublisher { }

        /// <summary>
        /// Logs each notification as "channel/event" and keeps the last sender and arguments. Its
        /// ISafeSubscriber methods pass straight to the matching EventChannels overloads with
        /// itself as the subscriber.
        /// </summary>
        class Subscriber : ISubscriber, ISafeSubscriber
        {
            public readonly List<string> Received = new List<string>();
            public IPublisher LastSender;
            public ObserverEventArgs LastArgs;

            /// <summary>
            /// Received keeps call order and every duplicate, so comparing it to an exact array
            /// also proves that no event arrived twice.
            /// </summary>
            public void ChannelNotification(IPublisher sender, string channelName, ObserverEventArgs e)
            {
                Received.Add(channelName + "/" + e.Name);
                LastSender = sender;
                LastArgs = e;
            }

            public void SafeSubscribe(string channelName) { EventChannels.Subscribe(channelName, this); }
            public void SafeSubscribe(string channelName, params string[] eventNames) { EventChannels.Subscribe(channelName, this, eventNames); }
            public void SafeUnsubscribe(string channelName) { EventChannels.Unsubscribe(channelName, this); }
            public void SafeUnsubscribe(string channelName, params string[] eventNames) { EventChannels.Unsubscribe(channelName, this, eventNames); }
        }

        /// <summary>
        /// ChannelNotification is implemented only explicitly here, and InheritedSubscriber gets it
        /// only by inheritance; the first test expects such a subscriber to be reached exactly
        /// once.
        /// </summary>
        class ExplicitSubscriber : ISubscriber
        {
            public int Count;
            void ISubscriber.ChannelNotification(IPublisher sender, string channelName, ObserverEventArgs e) { Count++; }
        }

        class InheritedSubscriber : ExplicitSubscriber { }

        /// <summary>Runs each Send on a thread of its own and waits for it, as a UI thread's context does.</summary>
        class OtherThreadContext : SynchronizationContext
        {
            /// <summary>
            /// Blocks until the callback has finished on its own thread. The 5 second limit turns a
            /// deadlock or hang into a TimeoutException instead of a stalled test run.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state)
            {
                var thread = new Thread(() => d(state));
                thread.Start();
                if (!thread.Join(5000))
                    throw new TimeoutException("Send did not return");
            }
        }

        /// <summary>Reads the channel table that EventChannels keeps.</summary>
        class Channels : EventChannels
        {
            /// <summary>
            /// mChannels is reached through a derived class because it is not public. A null table
            /// counts as having no channels.
            /// </summary>
            public static bool Has(string channelName) { return mChannels != null && mChannels.Contains(channelName); }
        }

        public EventChannelsTests()
        {
            // Start has an empty body; calling it only makes sure Collector's static constructor
            // has run before any test here.
            Collector.Start();
        }

        [Fact]
        public void PublishReachesEverySubscriberOfTheChannel()
        {
            var publisher = new Publisher();
            var one = new Subscriber();
            var two = new Subscriber();
            EventChannels.Subscribe("Issues", one);
            EventChannels.Subscribe("Issues", two);
            // Subscribing the same subscriber again must not add it twice: two still gets one
            // event and counts once in the total of 3 (one, two and inherited).
            EventChannels.Subscribe("Issues", two);
            var inherited = new InheritedSubscriber();
            EventChannels.Subscribe("Issues", inherited);

            EventChannels.Publish("Issues", publisher, "Saved", 42);
            // "Risks" has no subscribers, so this publish must deliver nothing and must not throw.
            EventChannels.Publish("Risks", publisher, "Saved");

            Assert.Equal(new[] { "Issues/Saved" }, one.Received.ToArray());
            Assert.Equal(new[] { "Issues/Saved" }, two.Received.ToArray());
            Assert.Same(publisher, one.LastSender);
            Assert.Equal(42, one.LastArgs.Value);
            Assert.Equal(1, inherited.Count);
            Assert.Equal(3, EventChannels.GetSubscriberCount("Issues"));
            Assert.True(EventChannels.ContainsSubscriber("Issues", one));
        }

        [Fact]
        public void NamedSubscribersGetOnlyTheirEventsAndNoEventTwice()
        {
            var publisher = new Publisher();
            var named = new Subscriber();
            var both = new Subscriber();
            // named hears only Saved and Closed; both hears every event and also asks for Saved by
            // name, but must still get Saved only once.
            EventChannels.Subscribe("Actions", named, "Saved", "Closed");
            EventChannels.Subscribe("Actions", both);
            EventChannels.Subscribe("Actions", both, "Saved");

            EventChannels.Publish("Actions", publisher, "Saved");
            // The ObserverEventArgs overload is used here; "Deleted" reaches both but not named,
            // who asked only for Saved and Closed.
            EventChannels.Publish("Actions", publisher, new ObserverEventArgs("Deleted"));

            Assert.Equal(new[] { "Actions/Saved" }, named.Received.ToArray());
            Assert.Equal(new[] { "Actions/Saved", "Actions/Deleted" }, both.Received.ToArray());
            // Without an event name, ContainsSubscriber and GetSubscriberCount see only all-event
            // subscribers. So named is false here, true with "Closed", the plain count is 1
            // (both), and the "Saved" count is 2 (named and both, each once).
            Assert.False(EventChannels.ContainsSubscriber("Actions", named));
            Assert.True(EventChannels.ContainsSubscriber("Actions", named, "Closed"));
            Assert.Equal(1, EventChannels.GetSubscriberCount("Actions"));
            Assert.Equal(2, EventChannels.GetSubscriberCount("Actions", "Saved"));
        }

        [Fact]
        public void UnsubscribeFromOneNameKeepsTheOthersAndFromAllDropsTheChannel()
        {
            var publisher = new Publisher();
            var sub = new Subscriber();
            EventChannels.Subscribe("Notes", sub, "Saved", "Closed");
            EventChannels.Subscribe("Notes", sub);

            // Removing one name leaves the other name and the all-event subscription in place.
            EventChannels.Unsubscribe("Notes", sub, "Saved");
            Assert.False(EventChannels.ContainsSubscriber("Notes", sub, "Saved"));
            Assert.True(EventChannels.ContainsSubscriber("Notes", sub, "Closed"));
            Assert.True(EventChannels.ContainsSubscriber("Notes", sub));

            // Unsubscribing without names also removes the remaining "Closed" entry. The channel
            // is then empty and its entry leaves the table, so the later publish reaches nobody
            // and the count is 0 instead of an error.
            EventChannels.Unsubscribe("Notes", sub);
            Assert.False(Channels.Has("Notes"));
            EventChannels.Publish("Notes", publisher, "Closed");
            Assert.Empty(sub.Received);
            Assert.Equal(0, EventChannels.GetSubscriberCount("Notes", "Closed"));
        }

        [Fact]
        public void ClearChannelsDropsEveryChannel()
        {
            var sub = new Subscriber();
            EventChannels.Subscribe("Departments", sub);
            EventChannels.Subscribe("Locations", sub, "Moved");

            // Removes both channels, including the named list on "Locations".
            EventChannels.ClearChannels();
            EventChannels.Publish("Departments", new Publisher(), "Saved");

            Assert.Empty(sub.Received);
            Assert.False(Channels.Has("Departments"));
            Assert.False(EventChannels.ContainsSubscriber("Locations", sub, "Moved"));
        }

        [Fact]
        public void PublishThroughAContextOnAnotherThreadReachesTheSubscriber()
        {
            var sub = new Subscriber();
            EventChannels.Subscribe("Contexts", sub);
            // The thread's previous context is restored in finally, so the OtherThreadContext does
            // not leak into later tests on this thread.
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new OtherThreadContext());
            try
            {
                // AsyncOperationManager.CreateOperation captures the current context, here
                // OtherThreadContext, into the static mAsyncOp. The test expects Publish to still
                // deliver the event with that operation in place; a blocked call would surface as
                // the 5 second TimeoutException.
                EventChannels.mAsyncOp = AsyncOperationManager.CreateOperation(null);
                EventChannels.Publish("Contexts", new Publisher(), "Saved");
            }
            finally
            {
                // Cleared even if Publish throws, so later tests publish without the captured
                // context.
                EventChannels.mAsyncOp = null;
                SynchronizationContext.SetSynchronizationContext(previous);
            }

            // Send joins the worker thread before returning, so the list written on that thread is
            // complete when it is read here.
            Assert.Equal(new[] { "Contexts/Saved" }, sub.Received.ToArray());
        }

        /// <summary>
        /// NoInlining keeps the new Subscriber out of the test method's frame. Because it runs on a
        /// thread that has already ended, no stack slot can keep it alive and only the channel
        /// refers to it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void SubscribeOneThatNothingKeeps(string channelName)
        {
            EventChannels.Subscribe(channelName, new Subscriber(), "Saved");
        }

        [Fact]
        public void TheCollectorDropsDeadSubscribersAndTheirChannel()
        {
            var live = new Subscriber();
            EventChannels.Subscribe("Hazards.Live", live);
            var thread = new Thread(() => SubscribeOneThatNothingKeeps("Hazards.Dead"));
            thread.Start();
            thread.Join();
            // Right after the thread ends the dead subscriber's channel still exists; it only goes
            // once the collector sees that the subscriber was collected.
            Assert.True(Channels.Has("Hazards.Dead"));

            var watch = Stopwatch.StartNew();
            // Each pass forces a collection, runs finalizers and gives the collector 200 ms. The
            // 30 second limit ends the loop so that the assert below fails instead of the test
            // hanging.
            while (Channels.Has("Hazards.Dead") && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Thread.Sleep(200);
            }

            Assert.False(Channels.Has("Hazards.Dead"));
            Assert.True(EventChannels.ContainsSubscriber("Hazards.Live", live));
            // Keeps live reachable up to here, so an optimised build cannot collect it early and
            // let the collector drop "Hazards.Live" too.
            GC.KeepAlive(live);
        }
    }
}
