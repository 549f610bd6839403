/*
 * Checks the channel API of the Observer namespace: Register on one channel or on all channels,
 * Publish, NotifySubscribers, UnRegister, UnRegisterAll and UnregisterFromAllChannels. It also
 * checks that many threads can register on a channel nobody has used before without an error.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Observer;
using Xunit;

namespace Observer.Tests
{
    public class EventChannelsTests
    {
        class Publisher : IPublisher { }

        class Subscriber : ISubscriber
        {
            public readonly List<ChannelEvent> Events = new List<ChannelEvent>();
            public void ChannelNotification(ChannelEvent evt) { Events.Add(evt); }
        }

        /// <summary>
        /// Removes itself from its channel and from all channels while a notification is being
        /// delivered. The test expects the publish that triggered this to finish and still reach
        /// the other subscribers.
        /// </summary>
        class Quitter : ISubscriber
        {
            public void ChannelNotification(ChannelEvent evt)
            {
                EventChannels.UnRegister(evt.Channel, this);
                EventChannels.UnregisterFromAllChannels(this);
            }
        }

        [Fact]
        public void PublishReachesRegisteredSubscribersUntilUnregistered()
        {
            var publisher = new Publisher();
            var one = new Subscriber();
            var all = new Subscriber();
            var quitters = new[] { new Quitter(), new Quitter() };
            EventChannels.Register("007.A", quitters[0]);
            EventChannels.RegisterForAllChannels(quitters[1]);
            EventChannels.Register("007.A", one);
            // A second registration must not double delivery: one ends with a single event.
            EventChannels.Register("007.A", one);
            EventChannels.RegisterForAllChannels(all);

            EventChannels.Publish(publisher, "007.A", "Saved", 42);
            // "007.B" has only all-channel subscribers, so all ends with 2 events while one keeps
            // 1. A null value is allowed.
            EventChannels.Publish(publisher, "007.B", "Other", null);

            Assert.Single(one.Events);
            Assert.Equal("Saved", one.Events[0].Name);
            Assert.Equal(42, one.Events[0].Value);
            Assert.Same(publisher, one.Events[0].Source);
            Assert.Equal(2, all.Events.Count);

            EventChannels.UnRegister("007.A", one);
            EventChannels.UnregisterFromAllChannels(all);
            // After both unregister, this publish leaves their counts unchanged.
            EventChannels.Publish(publisher, "007.A", "Saved", 43);
            Assert.Single(one.Events);
            Assert.Equal(2, all.Events.Count);
            // Keeps the quitters reachable until the test ends.
            GC.KeepAlive(quitters);
        }

        [Fact]
        public void UnRegisterAllRemovesTheSubscriberFromEveryChannel()
        {
            var sub = new Subscriber();
            EventChannels.Register("007.C", sub);
            EventChannels.Register("007.D", sub);
            EventChannels.UnRegisterAll(sub);
            // NotifySubscribers hands an already built ChannelEvent to one channel's subscribers,
            // skipping Publish.
            EventChannels.NotifySubscribers("007.C", new ChannelEvent(new Publisher(), "007.C", "x", 1));
            EventChannels.NotifySubscribers("007.D", new ChannelEvent(new Publisher(), "007.D", "x", 1));
            Assert.Empty(sub.Events);
        }

        [Fact]
        public void ThreadsRegisteringOnANewChannelAtOnceAllSucceed()
        {
            Exception error = null;
            // Each of up to 2000 rounds releases 8 threads at once through go, all registering on
            // a channel name new to that round. This races the creation of that channel. The first
            // recorded exception ends the loop.
            for (int round = 0; round < 2000 && error == null; round++)
            {
                var go = new ManualResetEventSlim();
                var threads = new Thread[8];
                for (int i = 0; i < threads.Length; i++)
                {
                    // The name depends on the round, so every round races a fresh channel rather
                    // than one that already exists.
                    string channel = "007.E" + round;
                    threads[i] = new Thread(() =>
                    {
                        go.Wait();
                        try { EventChannels.Register(channel, new Subscriber()); }
                        catch (Exception e) { error = e; }
                    });
                    threads[i].Start();
                }
                go.Set();
                foreach (Thread thread in threads)
                    thread.Join();
            }
            Assert.Null(error);
        }
    }
}
