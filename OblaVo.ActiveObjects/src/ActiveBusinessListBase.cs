/*
 * Gives a CSLA editable list the same observer and channel plumbing as ActiveBusinessBase and
 * keeps the list registered as an observer of its items. Added items are registered through the
 * list class's Register or RegisterNotify attribute, replaced items swap registration, and every
 * list change is followed by an IsDirty notification. Item notifications can be re-raised by the
 * list under an alias taken from its RegisterNotify attribute. RegisterAndSubscribe covers
 * attributed fields, the current items and, on the client, channels. mDisableAutoSubscribe turns
 * off all of the automatic wiring but still lets the subclass hooks run.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.Serialization;
using Csla;
using Csla.Core;
using Csla.Serialization;
using OblaVo.Observer;

namespace OblaVo.ActiveObjects
{
    /// <summary>
    /// Implements CSLA BusinessListBase and adds support for events.
    /// </summary>
    /// <typeparam name="T">The child collection type</typeparam>
    /// <typeparam name="C">The child item type</typeparam>
    [Serializable()]
    public abstract class ActiveBusinessListBase<T, C> : BusinessListBase<T, C>, ISafeSubscriber, IPublisherSubscriber
        where T : ActiveBusinessListBase<T, C> where C : ActiveBusinessBase<C>
    {
#region Properties

        /// <summary>
        /// When true, item registration on add or replace is skipped, as is the field, item and
        /// channel wiring in RegisterAndSubscribe and UnregisterAndUnsubscribe; IsDirty
        /// notifications still go out.
        /// </summary>
        protected bool mDisableAutoSubscribe = false;
        /// <summary>
        /// NotUndoable keeps CSLA's undo from capturing or restoring the observer list.
        /// </summary>
        [NotUndoable()]
        private WeakEventManager mEventManager;
        [NotUndoable()]
        private ChannelEventBuffer mChannelEventBuffer;

        /// <summary>
        /// Created on first use, so even the Enabled check allocates the manager.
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
        /// A newly added item is registered before base raises ListChanged, so handlers of that
        /// event already see the list registered to the item. The item is found at e.NewIndex;
        /// other change types register nothing here.
        /// </summary>
        protected override void OnListChanged(ListChangedEventArgs e)
        {
            if (!mDisableAutoSubscribe)
            {
                if (e.ListChangedType == ListChangedType.ItemAdded)
                {
                    object child = this[e.NewIndex];
                    ActiveEventHelper.RegisterToChild(this, child);
                }
            }

            base.OnListChanged(e);

            // Every list change, including a reset, is reported with the list's IsDirty.
            if (EventManager.Enabled)
                Notify(ActiveConstants.CIsDirty, IsDirty);
        }

        /// <summary>
        /// Replacing an item unregisters the list from the old item and registers it to the new item
        /// for all events, unless mDisableAutoSubscribe is set.
        /// </summary>
        protected override void SetItem(int index, C item)
        {
            // The old item is read at index before base.SetItem overwrites that slot. Unlike
            // OnListChanged, this path ignores the event names in the list's Register attribute.
            if (!mDisableAutoSubscribe)
                this[index].Unregister(this);

            base.SetItem(index, item);

            if (!mDisableAutoSubscribe)
                item.Register(this);
        }

#endregion
    #region Implementation of IObservable, IObserver and IPublisherSubscriber
    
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
        /// This is the same forwarding as in ActiveBusinessBase. The hook always runs, and a
        /// non-empty alias from IsRegisterNotify is re-raised with this list's property of that
        /// name if one exists, or else with the item's value. Which IsRegisterNotify overload
        /// applies depends on the collection interfaces this list implements.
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
        /// Does nothing while the manager is disabled; otherwise it hands e.Name, this list as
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
        /// Goes through the channel buffer, not the observer manager.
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
        /// A client-side copy rewires fields, items and channels before the channel buffer is
        /// rebound to this list; on the server nothing is re-registered.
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

        public bool ContainsObserver(IObserver observer)
        {
            return ContainsObserver(observer, Constants.CAllEvents);
        }

        public bool ContainsObserver(IObserver observer, string eventName)
        {
            return EventManager.Contains(observer, eventName);
        }

        /// <summary>
        /// Reads the field directly so that asking does not create a buffer; null means the buffer
        /// has not been created yet.
        /// </summary>
        public ArrayList GetChannelRegistrations()
        {
            if (mChannelEventBuffer == null)
                return null;

            return mChannelEventBuffer.GetChannelRegistrations();
        }

#endregion
#region Register and Subscribe and Unregister and Unsubscribe

        /// <summary>
        /// Items are registered using the list class's own Register or RegisterNotify attribute,
        /// and channel subscription is limited to the client.
        /// </summary>
        protected void RegisterAndSubscribe()
        {
            if (!mDisableAutoSubscribe)
            {
                ActiveEventHelper.RegisterToObjects(this);
                ActiveEventHelper.RegisterToChildren(this);

                if (CodeRunning.OnClient())
                    ActiveEventHelper.SubscribeToChannels(this);
            }

            OnRegisterAndSubscribe();
        }

        protected virtual void OnRegisterAndSubscribe()
        { }

        /// <summary>
        /// The subclass hook runs even when automatic wiring is disabled.
        /// </summary>
        protected void UnregisterAndUnsubscribe()
        {
            if (!mDisableAutoSubscribe)
            {
                ActiveEventHelper.UnregisterFromObjects(this);

                if (CodeRunning.OnClient())
                    ActiveEventHelper.UnsubscribeFromChannels(this);
            }

            OnUnregisterAndUnsubscribe();
        }

        protected virtual void OnUnregisterAndUnsubscribe()
        { }

#endregion
    }
}
