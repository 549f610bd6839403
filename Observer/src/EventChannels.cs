namespace Observer
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading;

    public class EventChannels
    {
        public class ChannelEventArgs
        {
            private ChannelEvent mEvt;
            private string mChannel;

            public ChannelEventArgs(string channel, ChannelEvent evt)
            {
                this.mEvt = evt;
                this.mChannel = channel;
            }

            public ChannelEvent Event
            {
                get { return this.mEvt; }
            }

            public string Channel
            {
                get { return this.mChannel; }
            }

        } // class ChannelEventArgs

        /// <summary>
        /// When set, every Publish is marshalled through its SynchronizationContext with Send, so
        /// the publisher blocks until the subscribers have run on that context.
        /// </summary>
        public static AsyncOperation mAsyncOp = null;

        private static Hashtable mChannels = new Hashtable();
        private static List<WeakReference> mAllChannelSubscribers = new List<WeakReference>();

        /// <summary>
        /// Returns the live weak entry whose target equals the subscriber, or null if there is
        /// none.
        /// </summary>
        private static WeakReference SubscriberEntry(ISubscriber subscriber,
                                                         ArrayList subscriberList)
        {
            foreach (WeakReference subEntry in subscriberList)
            {
                // IsAlive is checked first so a collected entry never matches; a null subscriber
                // therefore never finds an entry.
                if (subEntry.IsAlive && Object.Equals(subEntry.Target, subscriber))
                    return subEntry;
            }

            return null;
        }

        private static void CleanSubscribersList(ArrayList subscriberList)
        {
            // remove dead entries from back to front
            for (int index = subscriberList.Count - 1; index > -1; --index)
            {
                // Target is read again after IsAlive because the subscriber can be collected
                // between the two reads.
                if ((subscriberList[index] as WeakReference).IsAlive == false ||
                   (subscriberList[index] as WeakReference).Target == null)
                {
                    subscriberList.RemoveAt(index);
                }
            }

            // clean the all channel subscribers lists as well
            lock (mAllChannelSubscribers)
            for (int index = mAllChannelSubscribers.Count - 1; index > -1; --index)
            {
                if (mAllChannelSubscribers[index].IsAlive == false ||
                   mAllChannelSubscribers[index].Target == null)
                {
                    mAllChannelSubscribers.RemoveAt(index);
                }
            }
        }

        public static void Register(string channel, ISubscriber subscriber)
        {
            ArrayList channelList;

            // new channel?  create list of subscribers
            lock (mChannels.SyncRoot)
            {
                if (mChannels.ContainsKey(channel) == false)
                {
                    channelList = new ArrayList();
                    mChannels.Add(channel, channelList);
                }

                // get subscriber list
                channelList = mChannels[channel] as ArrayList;
            }

            lock (channelList.SyncRoot)
            {
                // no subscription of the same instance exists

                if (SubscriberEntry(subscriber, channelList) == null)
                    channelList.Add(new WeakReference(subscriber));
            } // end lock
        }

        public static void RegisterForAllChannels(ISubscriber subscriber)
        {
            // There is no duplicate check here, unlike Register, so registering twice gives two
            // notifications per event.
            lock (mAllChannelSubscribers)
                mAllChannelSubscribers.Add(new WeakReference(subscriber));
        }

        public static void UnregisterFromAllChannels(ISubscriber subscriber)
        {
            // remove the subscriber's entry, searching from back to front
            lock (mAllChannelSubscribers)
            for (int index = mAllChannelSubscribers.Count - 1; index > -1; --index)
            {
                // Only the last matching entry is removed, so a subscriber registered twice stays
                // registered once.
                if (Object.Equals(mAllChannelSubscribers[index].Target, subscriber))
                {
                    mAllChannelSubscribers.RemoveAt(index);
                    return;
                }
            }
        }

        public static void UnRegister(string channel, ISubscriber subscriber)
        {
            // the channel exists?
            if (mChannels.ContainsKey(channel) == true)
            {
                // get subscriber list
                ArrayList channelList = mChannels[channel] as ArrayList;

                lock (channelList.SyncRoot)
                {
                    WeakReference entry = SubscriberEntry(subscriber, channelList);
                    if (entry != null)
                        channelList.Remove(entry);

                    // no more subscribers to this channel?
                    if (channelList.Count == 0)
                        lock (mChannels.SyncRoot)
                            mChannels.Remove(channel);
                } // end lock
            }
        }

        public static void UnRegisterAll(ISubscriber subscriber)
        {
            // The keys are copied first because channels are removed from the table inside the
            // loop.
            ArrayList channels = new ArrayList(mChannels.Keys);
            for (int index = channels.Count - 1; index > -1; --index)
            {
                // get subscriber list
                ArrayList channelList = mChannels[channels[index]] as ArrayList;

                lock (channelList.SyncRoot)
                {
                    WeakReference entry = SubscriberEntry(subscriber, channelList);
                    if (entry != null)
                        channelList.Remove(entry);

                    // no more subscribers to this channel?
                    if (channelList.Count == 0)
                        lock (mChannels.SyncRoot)
                            mChannels.Remove(channels[index]);
                } // end lock
            }
        }

        // Notify directly on calling thread
        public static void NotifySubscribers(string channel, ChannelEvent evt)
        {
            NotifySubscribers(new ChannelEventArgs(channel, evt));
        }

        // Used as a delegate when publishing to a different context
        public static void NotifySubscribers(object args)
        {
            // The cast throws if anything other than ChannelEventArgs is passed, as is possible
            // when this is used as a SendOrPostCallback.
            ChannelEventArgs argsEvt = (ChannelEventArgs) args;
            ChannelEvent evt = argsEvt.Event;
            string channel = argsEvt.Channel;

            // the channel exists?
            if (mChannels.ContainsKey(channel) == true)
            {
                // get subscriber list
                ArrayList channelList = mChannels[channel] as ArrayList;

                // Subscribers are called while the channel lock is held, so a subscriber that
                // registers or unregisters on this channel from another thread inside its callback
                // waits until the notification finishes.
                lock (channelList.SyncRoot)
                {                // remove dead entries
                    // Dead entries are pruned before notifying, and the same pass also prunes the
                    // all-channel list under that list's lock.
                    CleanSubscribersList(channelList);

                    // notify subscribers, over a copy so that one may unregister in its callback
                    foreach (WeakReference subEntry in new ArrayList(channelList))
                    {
                        // is the receiver still alive?
                        object target = subEntry.Target;
                        if (target != null)
                            ((ISubscriber)target).ChannelNotification(evt);
                    }
                } // end lock
            }

            // notify all channel subscribers
            // this notification scheme is slow, especially when subscribers outnumber publishers
            // a better way, but less easy to use approach is to notify subscribers immediately
            // when they register
            WeakReference[] allChannelSubscribers;
            lock (mAllChannelSubscribers)
                allChannelSubscribers = mAllChannelSubscribers.ToArray();
            foreach (WeakReference subEntry in allChannelSubscribers)
            {
                // is the receiver still alive?
                object target = subEntry.Target;
                if (target != null)
                    ((ISubscriber)target).ChannelNotification(evt);
            }
        }

        public static void Publish(IPublisher publisher, string channel, string name, object val)
        {
            ChannelEvent evt = new ChannelEvent(publisher, channel, name, val);
            // The event carries the channel it was published on, so routing and payload always
            // agree.
            SafeNotifySubscribers(new ChannelEventArgs(evt.Channel, evt));
        }

        public static void Publish(ChannelEvent evt)
        {
            SafeNotifySubscribers(new ChannelEventArgs(evt.Channel, evt));
        }

        /// <summary>
        /// Both Publish overloads funnel through here, so both honour the captured context.
        /// </summary>
        private static void SafeNotifySubscribers(ChannelEventArgs args)
        {
            // delegate to allow UI thread to handle event
            if (mAsyncOp != null)
                mAsyncOp.SynchronizationContext.Send( new SendOrPostCallback(NotifySubscribers), args );
            // notify on this thread
            else
                NotifySubscribers(args);
        }
    }
}
