using System;
using System.Collections;
using System.Collections.Generic;
using Csla;

namespace OblaVo.ActiveObjects
{
    /// <summary>
    /// Buffers events and channels events publish/unpublish/subscribe/unsubscribe
    /// for an object.
    /// </summary>
    [Serializable()]
    public class ChannelEventBuffer
    {
        #region attributes methods

        /// <summary>
        /// Names of channels joined on the client; filled and emptied only on the client and, not
        /// being NotUndoable, serialized with the object.
        /// </summary>
        private ArrayList mChannelRegistrations = new ArrayList();
        
        /// <summary>
        /// The three buffers are filled only on the server and emptied on the client after replay.
        /// </summary>
        [NotUndoable]
        private ArrayList mEventBuffer = null;
        protected ArrayList EventBuffer
        {
            get
            {
                if (mEventBuffer == null)
                {
                    mEventBuffer = new ArrayList();

                }

                return mEventBuffer;

            }

        }
        
        [NotUndoable]
        private Dictionary<string, string[]> mSubscribeBuffer = null;
        protected Dictionary<string, string[]> SubscribeBuffer
        {
            get
            {
                if (mSubscribeBuffer == null)
                {
                    mSubscribeBuffer = new Dictionary<string, string[]>();

                }
                
                return mSubscribeBuffer;
                
            }
            
        }
        
        [NotUndoable]
        private Dictionary<string, string[]> mUnsubscribeBuffer = null;
        protected Dictionary<string, string[]> UnsubscribeBuffer
        {
            get
            {
                if (mUnsubscribeBuffer == null)
                {
                    mUnsubscribeBuffer = new Dictionary<string, string[]>();

                }
                
                return mUnsubscribeBuffer;
                
            }
            
        }

        #endregion

        #region methods

        /// <summary>
        /// Subscribes a channel.
        /// </summary>
        /// <param name="channelName">The borker channel name.</param>
        internal void SafeSubscribe(Observer.IPublisherSubscriber publisherSubscriber, string channelName, params string[] eventNames)
        {
            // On the server nothing reaches the channels; the request waits in the buffer for the
            // client.
            if (CodeRunning.OnServer() == true)
            {
                // An unsubscribe buffered before this subscribe is dropped, so that with the
                // replay order below the last call for a channel decides.
                UnsubscribeBuffer.Remove(channelName);
                if (SubscribeBuffer.ContainsKey(channelName) == false)
                {
                    SubscribeBuffer.Add(channelName, eventNames);
                }
                else
                {
                    // A repeated subscribe to the same channel replaces the earlier event names
                    // instead of merging them.
                    SubscribeBuffer[channelName] = eventNames;

                }

            }
            else
            {
                //On client
                OblaVo.Observer.EventChannels.Subscribe(channelName, publisherSubscriber, eventNames);

                // Each channel is listed once however many times it is subscribed.
                if (mChannelRegistrations.Contains(channelName) == false)
                {
                    mChannelRegistrations.Add(channelName);
                }
            }

        }

        /// <summary>
        /// Unsubscribes a channel.
        /// </summary>
        /// <param name="publisherSubscriber">Subscriber object.</param>
        /// <param name="channelName">Channel name wich is subscribed</param>
        /// <param name="eventNames">Event names wich is subscribed</param>
        internal void SafeUnsubscribe(Observer.IPublisherSubscriber publisherSubscriber, string channelName, params string[] eventNames)
        {
            if (CodeRunning.OnServer() == true)
            {
                if (UnsubscribeBuffer.ContainsKey(channelName) == false)
                {
                    UnsubscribeBuffer.Add(channelName, eventNames);
                }
                else
                {
                    // A repeated unsubscribe replaces the earlier event names for that channel.
                    UnsubscribeBuffer[channelName] = eventNames;

                }

            }
            else
            {
                //On client
                OblaVo.Observer.EventChannels.Unsubscribe(channelName, publisherSubscriber, eventNames);

                // Removing the name drops the whole channel from the list even if only some events
                // were unsubscribed.
                if (mChannelRegistrations.Contains(channelName) == true)
                {
                    mChannelRegistrations.Remove(channelName);
                }

            }

        }

        /// <summary>
        /// Publishes an event to a channel.
        /// </summary>
        /// <param name="publisherSubscriber">Publisher object.</param>
        /// <param name="channelName">Channel name witch subscriber is register.</param>
        /// <param name="e">Event argument.</param>
        internal void SafePublish(Observer.IPublisherSubscriber publisherSubscriber, string channelName, Observer.ObserverEventArgs e)
        {
            if (CodeRunning.OnServer() == true)
            {
                // Publishes are kept in order, and each one is kept, including duplicates.
                EventBuffer.Add(new ChannelEventInfo(channelName, e));

            }
            else
            {
                //On client
                OblaVo.Observer.EventChannels.Publish(channelName, publisherSubscriber, e);

            }
        }

        #endregion

        #region serialization methods

        /// <summary>
        /// Called by DCS when serializing.
        /// </summary>
        internal void OnSerializing()
        {
            //Serialize only if has data.

            if (mSubscribeBuffer != null && mSubscribeBuffer.Count == 0)
            {
                // An empty buffer is set to null so it is not written; the getters rebuild it on
                // demand.
                mSubscribeBuffer = null;

            }

            if (mUnsubscribeBuffer != null && mUnsubscribeBuffer.Count == 0)
            {
                mUnsubscribeBuffer = null;

            }

            if (mEventBuffer != null && mEventBuffer.Count == 0)
            {
                mEventBuffer = null;

            }

        }

        /// <summary>
        /// Called by DCS when deserializing.
        /// </summary>
        internal void OnDeserialized(Observer.IPublisherSubscriber publisherSubscriber)
        {
            // With the "Local" data portal proxy nothing is replayed and the buffers are kept.
            if (CodeRunning.OnClient() == true && ApplicationContext.DataPortalProxy != ActiveConstants.CLocalProxy)
            {
                try
                {
                    // The dictionaries fill themselves only after every [OnDeserialized]
                    // callback has run, so they are filled here before they are read.
                    mSubscribeBuffer?.OnDeserialization(null);
                    mUnsubscribeBuffer?.OnDeserialization(null);

                    if (mSubscribeBuffer != null)
                    {
                        // Subscribes are replayed before unsubscribes; a channel is in both only
                        // when the unsubscribe came last.
                        foreach (string channel in mSubscribeBuffer.Keys)
                        {
                            SafeSubscribe(publisherSubscriber, channel, mSubscribeBuffer[channel]);
                        }

                    }

                    if (mUnsubscribeBuffer != null)
                    {
                        foreach (string channel in mUnsubscribeBuffer.Keys)
                        {
                            SafeUnsubscribe(publisherSubscriber, channel, mUnsubscribeBuffer[channel]);
                        }

                    }
                    
                    // Publishes come last, so they reach the subscriptions just replayed, in
                    // buffered order.
                    if (mEventBuffer != null)
                    {
                        foreach (ChannelEventInfo channelInfo in mEventBuffer)
                        {
                            OblaVo.Observer.EventChannels.Publish(channelInfo.ChannelName, publisherSubscriber, channelInfo.ChannelEventArgs);
                        }
                        
                    }
                    
                }
                finally
                {
                    // Cleared in finally so a failing replay is not repeated by a later
                    // deserialization of the same data.
                    mEventBuffer = null;
                    mUnsubscribeBuffer = null;
                    mSubscribeBuffer = null;
                
                }
                
            }
            
        }

        #endregion

        #region temporal methods

        /// <summary>
        /// Gets the channel registrations.
        /// </summary>
        /// <returns>Array with the channels names.</returns>
        public ArrayList GetChannelRegistrations()
        {
            // The live list is returned, so changes by the caller also change this buffer's
            // record.
            return mChannelRegistrations;
        }

        #endregion
    }

    /// <summary>
    /// Handle channel information about an event.
    /// </summary>
    [Serializable()]
    public class ChannelEventInfo
    {
        /// <summary>
        /// Serializable pair of channel and event, so a publish on the server can cross to the
        /// client.
        /// </summary>
        private Observer.ObserverEventArgs mEventArgs = null;
        private string mChannelName = String.Empty;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="channelName">Channel name.</param>
        /// <param name="args">Arguments.</param>
        public ChannelEventInfo(string channelName, Observer.ObserverEventArgs args)
        {
            mChannelName = channelName;
            mEventArgs = args;
        }

        /// <summary>
        /// Gets the channel name.
        /// </summary>
        public string ChannelName
        {
            get { return mChannelName; }
        }
        
        /// <summary>
        /// Gets the event arguments.
        /// </summary>
        public Observer.ObserverEventArgs ChannelEventArgs
        {
            get { return mEventArgs; }
        }
    }
}
