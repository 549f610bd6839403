using System;
using Csla;

namespace OblaVo.ActiveObjects
{
    /// <summary>
    /// Implements the base object for the framework while handling
    /// read only objects.  See the ActiveBusinessBase for more information.
    /// </summary>
    /// <typeparam name="T">Type of concrete class deriving
    /// from this object.</typeparam>
    [Serializable()]
    public abstract class ActiveReadOnlyBase<T> : 
        ReadOnlyBase<T>, Observer.IPublisherSubscriber
        where T : ActiveReadOnlyBase<T>
    {
        #region events and channels methods

        /// <summary>
        /// Not undoable, so n-level undo never snapshots or restores the observer list; created on
        /// first use so an object that never notifies carries no manager.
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
                // Lazy creation also covers a deserialized instance whose field arrived null, so
                // every caller may use EventManager without a null check.
                if (mEventManager == null)
                {
                    mEventManager = new Observer.WeakEventManager();

                }

                return mEventManager;

            }

        }
        /// <summary>
        /// Not undoable: an undo must not drop or replay channel work that is still buffered.
        /// </summary>
        [NotUndoable]
        private ChannelEventBuffer mChannelEventBuffer = null;
        /// <summary>
        /// Private, so subclasses reach the buffer only through SafeSubscribe, SafeUnsubscribe and
        /// SafePublish, which keep the server/client split in one place.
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
            // "___ALL_EVENTS___" is the event name that stands for every event, so this overload
            // subscribes to the whole channel.
            SafeSubscribe(channelName, Observer.Constants.CAllEvents);
        }

        /// <summary>
        /// Subscribes a channel.
        /// </summary>
        /// <param name="channelName">The borker channel name.</param>
        /// <param name="eventNames">The event names to subscribe.</param>
        public void SafeSubscribe(string channelName, params string[] eventNames)
        {
            // On the server this only records the request; the real subscription happens on the
            // client after deserialization.
            ChannelEventBuffer.SafeSubscribe(this, channelName, eventNames);
        }

        /// <summary>
        /// Unsubscribes a channel.
        /// </summary>
        /// <param name="channelName">The channel name to unsubscribe.</param>
        public void SafeUnsubscribe(string channelName)
        {
            // Uses the same all-events name as SafeSubscribe, so it undoes a whole-channel
            // subscription.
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
            // The handler wraps observer.Notification, so one observer registered for several
            // names gets one callback per matching event.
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
            // Removal builds a new delegate over the same method and target, so it matches by
            // delegate equality, not by instance.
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
            // The subclass hook runs first and always, even when the event manager is disabled, so
            // it sees every incoming notification.
            OnNotification(sender, e);

            // With the manager disabled, incoming notifications are not relayed, so a notification
            // loop cannot start while it is off.
            if (EventManager.Enabled == true)
            {
                //Registered objects
                string propertyName = ActiveEventHelper.IsRegisterNotify(this, sender, e.Name);
                // An empty name means the sender and event are not mapped to a property of this
                // object, so nothing is relayed.
                if (propertyName.Trim().Length > 0)
                {
                    object value = null;
                    // The current property value is preferred; e.Value is used only when the
                    // property cannot be read into value.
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
            // Object registrations are made on both sides; only channel subscriptions are limited
            // to the client.
            ActiveEventHelper.RegisterToObjects(this);

            // On the server, channel subscriptions are never made here; any SafeSubscribe there
            // goes to the buffer.
            if (CodeRunning.OnClient() == true)
            {
                ActiveEventHelper.SubscribeToChannels(this);

            }

            // Runs last, so an override sees every registration and subscription already in place.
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
            // Mirrors RegisterAndSubscribe: channels are left only on the client, where they were
            // joined.
            ActiveEventHelper.UnregisterFromObjects(this);

            if (CodeRunning.OnClient() == true)
            {
                ActiveEventHelper.UnsubscribeFromChannels(this);

            }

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
            // Nothing is sent while disabled, so a Notify called during that time is lost, not
            // queued.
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
            // Goes through the buffer so a publish on the server is held until the object reaches
            // the client.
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
            // Empty buffers are set to null before the graph is written, so only pending channel
            // work travels.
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
        protected override void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            base.OnDeserialized(context);

            // Registration and subscription happen only on the client; a copy deserialized on the
            // server stays passive.
            if (CodeRunning.OnClient() == true)
            {
                // Must run before the buffer is replayed, so subscriptions exist before buffered
                // events are published.
                RegisterAndSubscribe();
            }

            // Replays subscribe, then unsubscribe, then publish requests recorded on the server,
            // and clears the buffer.
            ChannelEventBuffer.OnDeserialized(this);

            // Subclass hook runs after replay, so it sees the object fully wired.
            OnDeserializedObject(context);
        }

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
            // Asks about the all-events registration only; an observer registered for named events
            // alone may not match.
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
