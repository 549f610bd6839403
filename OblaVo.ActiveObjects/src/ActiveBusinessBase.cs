/*
 * Adds observer-style change events to a CSLA editable object. Each property change is pushed,
 * together with the current IsDirty value, through a lazily created WeakEventManager to observers
 * that called Register. Notifications coming back from registered fields can be re-raised under an
 * alias chosen by their RegisterNotify attribute. Channel subscriptions and publications go
 * through a separate ChannelEventBuffer, which is prepared during serialization and rebound after
 * deserialization. RegisterAndSubscribe wires the object to its attributed fields and, on the
 * client only, to the channels named in its Subscribe attribute; each phase ends in a virtual hook
 * for subclasses.
 */
using System;
using System.Runtime.Serialization;
using Csla;
using Csla.Core;
using Csla.Serialization;
using OblaVo.Observer;

namespace OblaVo.ActiveObjects
{
    /// <summary>
    /// Event based base class for the CSLA BusinessBase class.  This class will generate events when
    /// properties are assigned.  Child class properties that implement the ISubscriber interface will have
    /// events forwarded when the implementing child class uses the Active.Register attirbute and provides
    /// a list of event names that are to be forwared.
    /// </summary>
    /// <typeparam name="T">The inherited class on which forwarding is to be implemented</typeparam>
    [Serializable()]
    public abstract class ActiveBusinessBase<T> : BusinessBase<T>, ISafeSubscriber, IPublisherSubscriber
        where T : ActiveBusinessBase<T>
    {
#region Properties

        /// <summary>
        /// Marked NotUndoable so CSLA's undo snapshots leave the observer list alone; an undo
        /// neither drops nor restores registrations.
        /// </summary>
        [NotUndoable()]
        private WeakEventManager mEventManager;
        [NotUndoable()]
        private ChannelEventBuffer mChannelEventBuffer;

        /// <summary>
        /// Created on first use, so every path that reads EventManager, including the Enabled
        /// checks, allocates the manager if it is still null.
        /// </summary>
        protected WeakEventManager EventManager
        {
            get
            {
                if (mEventManager == null)
                    mEventManager = new WeakEventManager();

                return mEventManager;
            }
        }

        private ChannelEventBuffer ChannelEventBuffer
        {
            get
            {
                if (mChannelEventBuffer == null)
                    mChannelEventBuffer = new ChannelEventBuffer();

                return mChannelEventBuffer;
            }
        }

#endregion

#region Csla virtual method overrides

        /// <summary>
        /// CSLA's own notification is raised first. Observers then get the property's current
        /// value, read through TypeDescriptor, followed by IsDirty. A name with no matching
        /// property, such as an empty one, is sent with a null value.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (EventManager.Enabled)
            {
                Notify(propertyName, ReflectionHelper.GetPropertyValue(this, propertyName));

                Notify(ActiveConstants.CIsDirty, IsDirty);
            }
        }

#endregion

#region Implementation of IObservable, IObserver and IPublisherSubscriber

        public void Register(IObserver observer, params string[] eventNames)
        {
            EventManager.Add(new ObserverNotificationHandler(observer.Notification), eventNames);
        }

        public void Register(IObserver observer)
        {
            EventManager.Add(new ObserverNotificationHandler(observer.Notification));
        }

        public void Unregister(IObserver observer, params string[] eventNames)
        {
            EventManager.Remove(new ObserverNotificationHandler(observer.Notification), eventNames);
        }

        public void Unregister(IObserver observer)
        {
            EventManager.Remove(new ObserverNotificationHandler(observer.Notification));
        }

        /// <summary>
        /// With no event names, the subscription covers Constants.CAllEvents.
        /// </summary>
        public void SafeSubscribe(string channelName)
        {
            SafeSubscribe(channelName, Constants.CAllEvents);
        }

        public void SafeSubscribe(string channelName, params string[] eventNames)
        {
            ChannelEventBuffer.SafeSubscribe(this, channelName, eventNames);
        }

        public void SafeUnsubscribe(string channelName)
        {
            SafeUnsubscribe(channelName, Constants.CAllEvents);
        }

        public void SafeUnsubscribe(string channelName, params string[] eventNames)
        {
            ChannelEventBuffer.SafeUnsubscribe(this, channelName, eventNames);
        }

        public void ChannelNotification(IPublisher sender, string channelName, ObserverEventArgs e)
        {
            OnChannelNotification(sender, channelName, e);
        }

        protected virtual void OnChannelNotification(IPublisher sender, string channelName, ObserverEventArgs e)
        { }

        /// <summary>
        /// The subclass hook sees every incoming notification, even while events are disabled.
        /// Forwarding happens only when IsRegisterNotify maps the event to a non-empty name. If
        /// this object has a property with that name, its current value is sent; otherwise the
        /// sender's value is sent. For example, a field marked RegisterNotify("Total:OrderTotal")
        /// turns the child's Total event into OrderTotal, carrying this object's OrderTotal
        /// property when it exists.
        /// </summary>
        public void Notification(IObservable sender, ObserverEventArgs e)
        {
            OnNotification(sender, e);

            if (EventManager.Enabled)
            {
                string registerName = ActiveEventHelper.IsRegisterNotify(this, sender, e.Name);

                if (registerName.Trim().Length > 0)
                {
                    object pvalue = null;

                    if (ReflectionHelper.AssignPropertyValue(this, registerName, ref pvalue))
                    {
                        Notify(registerName, pvalue);
                    }
                    else
                    {
                        Notify(registerName, e.Value);
                    }
                }
            }
        }

        protected virtual void OnNotification(IObservable sender, ObserverEventArgs e)
        { }

        /// <summary>
        /// Field registration runs on both sides, but channel subscription runs only where
        /// CodeRunning reports a client. The subclass hook runs last, so it sees the finished
        /// wiring.
        /// </summary>
        protected void RegisterAndSubscribe()
        {
            ActiveEventHelper.RegisterToObjects(this);

            if (CodeRunning.OnClient())
                ActiveEventHelper.SubscribeToChannels(this);

            OnRegisterAndSubscribe();
        }

        protected virtual void OnRegisterAndSubscribe()
        { }

        protected void UnregisterAndUnsubscribe()
        {
            ActiveEventHelper.UnregisterFromObjects(this);

            if (CodeRunning.OnClient())
                ActiveEventHelper.UnsubscribeFromChannels(this);

            OnUnregisterAndUnsubscribe();
        }

        protected virtual void OnUnregisterAndUnsubscribe()
        { }

#endregion
#region Supporign methods

        protected void Notify(string name, object value)
        {
            Notify(new ObserverEventArgs(name, value));
        }

        protected void Notify(string name)
        {
            Notify(new ObserverEventArgs(name));
        }

        /// <summary>
        /// Does nothing while the manager is disabled; otherwise it hands e.Name, this object as
        /// sender, and e to the manager.
        /// </summary>
        protected void Notify(ObserverEventArgs e)
        {
            if (EventManager.Enabled)
                EventManager.Invoke(e.Name, this, e);
        }

        protected void SafePublish(string channelName, string name)
        {
            SafePublish(channelName, new ObserverEventArgs(name));
        }

        protected void SafePublish(string channelName, string name, object value)
        {
            SafePublish(channelName, new ObserverEventArgs(name, value));
        }

        /// <summary>
        /// Publication goes through the channel buffer rather than the observer manager, so channel
        /// subscribers and registered observers are reached separately.
        /// </summary>
        protected void SafePublish(string channelName, ObserverEventArgs e)
        {
            ChannelEventBuffer.SafePublish(this, channelName, e);
        }

#endregion
#region Serialization support

		/// <summary>
		/// The channel buffer is prepared before the subclass hook runs.
		/// </summary>
		[OnSerializing()]
		protected void OnSerializing(StreamingContext context)
        {
            ChannelEventBuffer.OnSerializing();

		    OnSerializingObject(context);
		}

		protected virtual void OnSerializingObject(StreamingContext context)
        { }

		[OnSerialized()]
		protected void OnSerialized(StreamingContext context)
        {
            OnSerializedObject(context);
		}

        protected virtual void OnSerializedObject(StreamingContext context)
        { }

        /// <summary>
        /// After base restoration, a client-side copy re-registers to its fields and channels
        /// before the channel buffer is rebound to this instance, and the subclass hook runs last.
        /// On the server no registration is attempted.
        /// </summary>
        protected override void OnDeserialized(StreamingContext context)
        {
            base.OnDeserialized(context);

            if (CodeRunning.OnClient())
                RegisterAndSubscribe();

            ChannelEventBuffer.OnDeserialized(this);

            OnDeserializedObject(context);
        }

        protected virtual void OnDeserializedObject(StreamingContext context)
        { }

#endregion

#region Other supporting methods

        /// <summary>
        /// Without an event name, the check is made against Constants.CAllEvents.
        /// </summary>
        public bool ContainsObserver(IObserver observer)
        {
            return ContainsObserver(observer, Constants.CAllEvents);
        }

        public bool ContainsObserver(IObserver observer, string eventName)
        {
            return EventManager.Contains(observer, eventName); 
        }

        public int GetReferenceCount(string eventName)
        {
            return EventManager.GetReferenceCount(eventName);
        }

        public int GetReferenceCount()
        {
            return GetReferenceCount(Constants.CAllEvents);
        }

        #endregion
    }
}
