using System;
using System.Collections.Generic;
using Csla;

namespace OblaVo.ActiveObjects
{
    /// <summary>
    /// Implements the base object for the framework while handling
    /// read only objects.  See the ActiveBusinessBase for more information.
    /// </summary>
    /// <typeparam name="T">Type of concrete list deriving
    /// from this object.</typeparam>
    /// <typeparam name="C">Type of concrete class deriving
    /// from child object.</typeparam>
    [Serializable()]
    public abstract class ActiveReadOnlyListBase<T, C> : 
        ReadOnlyListBase<T, C>, Observer.IPublisherSubscriber
        where T : ActiveReadOnlyListBase<T, C>
        where C : ActiveReadOnlyBase<C>
    {
        #region child

        /// <summary>
        /// Called when list item collection changes.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnListChanged(System.ComponentModel.ListChangedEventArgs e)
        {
            // Children are registered with the list only on the client; on the server nothing is
            // registered here.
            if (CodeRunning.OnClient() == true)
            {
                if (e.ListChangedType == System.ComponentModel.ListChangedType.ItemAdded)
                {
                    // For ItemAdded, NewIndex points at the item just inserted.
                    object item = this[e.NewIndex];
                    ActiveEventHelper.RegisterToChild(this, item);
                }
                else if (e.ListChangedType == System.ComponentModel.ListChangedType.Reset)
                {
                    // A Reset gives no index, so every item is registered again; RegisterToChild
                    // is called once per item each time.
                    foreach (C item in this)
                    {
                        ActiveEventHelper.RegisterToChild(this, item);

                    }
                }
            }

            // The base raises ListChanged after children are wired, so handlers of that event can
            // rely on them.
            base.OnListChanged(e);

            // Every list change, including ItemChanged, is reported to observers as IsDirty with
            // value true.
            if (EventManager.Enabled == true)
            {
                Notify(ActiveConstants.CIsDirty, true);
            }
        }

        /// <summary>
        /// Called when item is changed.
        /// </summary>
        /// <param name="index">Index of the item.</param>
        /// <param name="item">Item that changed.</param>
        protected override void SetItem(int index, C item)
        {
            // The replaced item is unregistered; the replacement is registered after the base stores
            // it, so the list observes it from the moment it is in place.
            this[index].Unregister(this);
            base.SetItem(index, item);

            //I have to registert item with parent
            item.Register(this);
        }
        #endregion

        #region events and channels methods

        /// <summary>
        /// Not undoable, so undo neither copies nor restores the list's observers.
        /// </summary>
        [NotUndoable]
        private Observer.WeakEventManager mEventManager = null;
        /// <summary>
        /// Gets the event manager.
        /// </summary>
        /// <value>The event manager.</value>
        protected Observer.WeakEventManager EventManager
        {
            get
            {
                if (mEventManager == null)
                {
                    mEventManager = new Observer.WeakEventManager();

                }

                return mEventManager;

            }

        }
        /// <summary>
        /// Not undoable: an undo must not drop or replay buffered channel work.
        /// </summary>
        [NotUndoable]
        private ChannelEventBuffer mChannelEventBuffer = null;
        /// <summary>
        /// Private so channel work only passes through the Safe* methods and their server/client
        /// split.
        /// </summary>
        private ChannelEventBuffer ChannelEventBuffer
        {
            get
            {
                if (mChannelEventBuffer == null)
                {
                    mChannelEventBuffer = new ChannelEventBuffer();

                }

                return mChannelEventBuffer;

            }

        }

        #region Subscribe/Publish/Unsubscribe

        /// <summary>
        /// Subscribes a channel.
        /// </summary>
        /// <param name="channelName">The borker channel name.</param>
        public void SafeSubscribe(string channelName)
        {
            // "___ALL_EVENTS___" stands for every event, so this subscribes to the whole channel.
            SafeSubscribe(channelName, Observer.Constants.CAllEvents);
        }

        /// <summary>
        /// Subscribes a channel.
        /// </summary>
        /// <param name="channelName">The borker channel name.</param>
        /// <param name="eventNames">The event names to subscribe.</param>
        public void SafeSubscribe(string channelName, params string[] eventNames)
        {
            // On the server this only records the request for replay on the client.
            ChannelEventBuffer.SafeSubscribe(this, channelName, eventNames);
        }

        /// <summary>
        /// Unsubscribes a channel.
        /// </summary>
        /// <param name="channelName">The channel name to unsubscribe.</param>
        public void SafeUnsubscribe(string channelName)
        {
            // Uses the all-events name to undo a whole-channel subscription.
            SafeUnsubscribe(channelName, Observer.Constants.CAllEvents);
        }

        /// <summary>
        /// Unsubscribes a channel.
        /// </summary>
        /// <param name="channelName">The channel name to unsubscribe.</param>
        /// <param name="eventNames">The event names to unsubscribe.</param>
        public void SafeUnsubscribe(string channelName, params string[] eventNames)
        {
            ChannelEventBuffer.SafeUnsubscribe(this, channelName, eventNames);
        }

        #endregion

        #region IPublisher and ISubscriber

        /// <summary>
        /// Handle the notify received from channels.
        /// </summary>
        /// <param name="sender">Sender of the notification.</param>
        /// <param name="channelName">Channel name wich triggerd the event.</param>
        /// <param name="e">Arguments of the notification.</param>
        public void ChannelNotification(Observer.IPublisher sender, 
            string channelName, Observer.ObserverEventArgs e)
        {
            // Forwards to the overridable hook; this class has no reaction of its own to channel
            // events.
            OnChannelNotification(sender, channelName, e);
        }

        /// <summary>
        /// Called when channel notify.
        /// </summary>
        /// <param name="sender">Sender of the notification.</param>
        /// <param name="channelName">Channel name wich triggerd the event.</param>
        /// <param name="e">Arguments of the notification.</param>
        protected virtual void OnChannelNotification(Observer.IPublisher sender, 
            string channelName, Observer.ObserverEventArgs e)
        {
        }

        #endregion

        #region IObservable

        /// <summary>
        /// Register an observer to some events.
        /// </summary>
        /// <param name="observer">Observer to register.</param>
        /// <param name="eventNames">Events names to subscribe.</param>
        public void Register(Observer.IObserver observer, params string[] eventNames)
        {
            // One handler per observer and event name; the observer's Notification method is the
            // target.
            EventManager.Add(new Observer.ObserverNotificationHandler(observer.Notification), eventNames);
        }

        /// <summary>
        /// Register an observer to all events.
        /// </summary>
        /// <param name="observer">Observer to subscribe.</param>
        public void Register(Observer.IObserver observer)
        {
            EventManager.Add(new Observer.ObserverNotificationHandler(observer.Notification));
        }

        /// <summary>
        /// Unregister an observer from some events.
        /// </summary>
        /// <param name="observer">Observer to unregister.</param>
        /// <param name="eventNames">Events names to unsubscribe.</param>
        public void Unregister(Observer.IObserver observer, params string[] eventNames)
        {
            // A new delegate over the same method and target matches the registered one by
            // delegate equality.
            EventManager.Remove(new Observer.ObserverNotificationHandler(observer.Notification), eventNames);
        }

        /// <summary>
        /// Unregister an observer from all events.
        /// </summary>
        /// <param name="observer">Observer to unsubscribe.</param>
        public void Unregister(Observer.IObserver observer)
        {
            EventManager.Remove(new Observer.ObserverNotificationHandler(observer.Notification));
        }

        #endregion

        #region IObserver

        /// <summary>
        /// Receives the notification.
        /// </summary>
        /// <param name="sender">Observable sender that fired the event.</param>
        /// <param name="e">Parameter that contains information about the event.</param>
        public void Notification(Observer.IObservable sender, Observer.ObserverEventArgs e)
        {
            // The hook runs first and always, even with the manager disabled.
            OnNotification(sender, e);

            // EndUpdate from a child turns into ItemChanged for that child's index, so bound views
            // refresh that row.
            // The type test keeps an EndUpdate from a non-child sender from reaching the cast; an
            // item the list no longer holds changes no row.
            if (e.Name == "EndUpdate" && e.Value is C && this.Contains((C)e.Value))
            {
                this.OnListChanged(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.ItemChanged, this.IndexOf((C)e.Value)));

            }

            // While disabled, incoming notifications are not relayed to this list's observers.
            if (EventManager.Enabled == true)
            {
                //Registered objects
                string propertyName = ActiveEventHelper.IsRegisterNotify(this, sender, e.Name);
                // An empty name means the sender's event is not mapped to a property of this list.
                if (propertyName.Trim().Length > 0)
                {
                    object value = null;
                    // The current property value wins; e.Value is used only when the property
                    // cannot be read.
                    if (ReflectionHelper.AssignPropertyValue(this, propertyName, ref value))
                    {
                        Notify(propertyName, value);
                    }
                    else
                    {
                        Notify(propertyName, e.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Called when notification receive.
        /// </summary>
        /// <param name="sender">Observable sender that fired the event.</param>
        /// <param name="e">Parameter that contains information about the event.</param>
        protected virtual void OnNotification(Observer.IObservable sender, Observer.ObserverEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Registers to and subscribes the object.
        /// </summary>
        protected void RegisterAndSubscribe()
        {
            // Registers with linked objects and with each child before any channel subscription.
            ActiveEventHelper.RegisterToObjects(this);
            ActiveEventHelper.RegisterToChildren(this);

            // Channel subscriptions are made only on the client.
            if (CodeRunning.OnClient() == true)
            {
                ActiveEventHelper.SubscribeToChannels(this);

            }

            // Runs last, so an override sees every registration in place.
            OnRegisterAndSubscribe();

        }

        /// <summary>
        /// Called when object is registered and subscribed.
        /// </summary>
        protected virtual void OnRegisterAndSubscribe()
        {
        }

        /// <summary>
        /// Unregisters and/or unsubscribes the object.
        /// </summary>
        protected void UnregisterAndUnsubscribe()
        {
            // Channels are left here on both sides, unlike the read-only object, which leaves them
            // only on the client.
            ActiveEventHelper.UnregisterFromObjects(this);
            ActiveEventHelper.UnsubscribeFromChannels(this);

            OnUnregisterAndUnsubscribe();

        }

        /// <summary>
        /// Called when object is unregistered and unsubscribed.
        /// </summary>
        protected virtual void OnUnregisterAndUnsubscribe()
        {
        }

        #region Notify and Publish

        /// <summary>
        /// Fire the Notify event.
        /// </summary>
        /// <param name="name">Name of event.</param>
        /// <param name="value">Value of argument.</param>
        protected void Notify(string name, object value)
        {
            // The event name is also the key observers registered under.
            Notify(new Observer.ObserverEventArgs(name, value));
        }

        /// <summary>
        /// Fire the Notify event.
        /// </summary>
        /// <param name="name">Name of event.</param>
        protected void Notify(string name)
        {
            Notify(new Observer.ObserverEventArgs(name));
        }

        /// <summary>
        /// Fire the Notify event.
        /// </summary>
        /// <param name="e">Arguments of event.</param>
        protected void Notify(Observer.ObserverEventArgs e)
        {
            // Nothing is sent while disabled, and the event is not queued for later.
            if (EventManager.Enabled == true)
            {
                EventManager.Invoke(e.Name, this, e);

            }
        }

        #region Safe publish to event channel

        /// <summary>
        /// Publishes an event without arguments to the channel.
        /// </summary>
        /// <param name="channelName">Channel name.</param>
        /// <param name="name">Event name.</param>
        protected void SafePublish(string channelName, string name)
        {
            SafePublish(channelName, new Observer.ObserverEventArgs(name));

        }

        /// <summary>
        /// Publishes an event to the channel.
        /// </summary>
        /// <param name="channelName">Channel name.</param>
        /// <param name="name">Event name.</param>
        /// <param name="value">Argument value.</param>
        protected void SafePublish(string channelName, string name, object value)
        {
            SafePublish(channelName, new Observer.ObserverEventArgs(name, value));

        }

        /// <summary>
        /// Publishes an event to the channel.
        /// </summary>
        /// <param name="channelName">Channel name.</param>
        /// <param name="e">Event arguments.</param>
        protected void SafePublish(string channelName, Observer.ObserverEventArgs e)
        {
            // Held on the server and published on the client after deserialization.
            ChannelEventBuffer.SafePublish(this, channelName, e);
        }

        #endregion

        #endregion

        #endregion

        #region serialization

        /// <summary>
        /// Called by DCS when serializing.
        /// </summary>
        [System.Runtime.Serialization.OnSerializing()]
        protected void OnSerializing(System.Runtime.Serialization.StreamingContext context)
        {
            // Empty buffers become null so only pending work is serialized.
            ChannelEventBuffer.OnSerializing();

            OnSerializingObject(context);

        }

        protected virtual void OnSerializingObject(System.Runtime.Serialization.StreamingContext context)
        {
        }

        /// <summary>
        /// Called by DCS when serialized.
        /// </summary>
        [System.Runtime.Serialization.OnSerialized()]
        protected void OnSerialized(System.Runtime.Serialization.StreamingContext context)
        {
            OnSerializedObject(context);
        }

        protected virtual void OnSerializedObject(System.Runtime.Serialization.StreamingContext context)
        {
        }

        /// <summary>
        /// Called by DCS when deserializing.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized()]
        protected void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            // Only a client-side copy registers and subscribes; a server copy stays passive.
            if (CodeRunning.OnClient() == true)
            {
                // Must come before the replay so buffered publishes find the subscriptions.
                RegisterAndSubscribe();
            }

            // Replays and then clears the server-side subscribe, unsubscribe and publish requests.
            ChannelEventBuffer.OnDeserialized(this);

            OnDeserializedObject(context);
        }

        /// <summary>
        /// Runs after replay, so the list is fully wired when the override runs.
        /// </summary>
        protected virtual void OnDeserializedObject(System.Runtime.Serialization.StreamingContext context)
        {
        }

        #endregion

        #region ISafeObserver Members

        /// <summary>
        /// Test if has an observer.
        /// </summary>
        /// <param name="observer">Observer to test.</param>
        /// <returns>True if has, false otherwise.</returns>
        public bool ContainsObserver(Observer.IObserver observer)
        {
            // Checks only the all-events registration.
            return ContainsObserver(observer, Observer.Constants.CAllEvents);
        }

        /// <summary>
        /// Test if has an observer for an event.
        /// </summary>
        /// <param name="eventName">Event name to test.</param>
        /// <param name="observer">Observer to test.</param>
        /// <returns>True if has, false otherwise.</returns>
        public bool ContainsObserver(Observer.IObserver observer, string eventName)
        {
            return EventManager.Contains(observer, eventName);
        }

        #endregion
    }
}
