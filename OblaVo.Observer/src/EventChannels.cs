/*
 * Static publish/subscribe hub that maps channel names to WeakEventManager instances, creating one
 * on the first Subscribe and dropping it once it has no event entries. Subscribers are stored as
 * weak delegates to their ChannelNotification method, either under the all-events name or per
 * event name, so a subscription does not keep the subscriber alive. Publish finds the channel and
 * has its manager call the matching handlers, directly or on mAsyncOp's synchronization context.
 * Subscribe, Unsubscribe, Publish and ClearChannels take EventLock.Lock, the same lock WeakEventGC
 * holds when it prunes empty channels.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace OblaVo.Observer
{
	public class EventChannels
	{
		/// <summary>This class represents a collection of publish subscribe channels.
		/// You can publish and subscribe to an event channel.</summary>
		///
		protected static HybridDictionary mChannels;

		/// <summary>
		/// When set, Publish runs delivery through this operation's SynchronizationContext; when
		/// null, handlers run on the publishing thread.
		/// </summary>
		public static AsyncOperation mAsyncOp;

		internal static HybridDictionary GetChannels()
		{
			if (mChannels == null)
			{
				mChannels = new HybridDictionary();
			}
			return mChannels;
		}

		/// <summary>Subscribe a method to an event channel.</summary>
		///
		public static void Subscribe(string channelName, ISubscriber subscriber)
		{
			// Registers under the all-events name, so the subscriber receives every event
			// published on the channel.
			Subscribe(channelName, subscriber, Constants.CAllEvents);
		}

		/// <summary>Subscribe a method to an event channel.</summary>
		///
		public static void Subscribe(string channelName, ISubscriber subscriber, params string[] eventNames)
		{
			lock (EventLock.Lock)
			{
				HybridDictionary lChannels = GetChannels();
				WeakEventManager lWeakEventManager = (WeakEventManager) lChannels[channelName];
				if (lWeakEventManager == null)
				{
					lWeakEventManager = new WeakEventManager();
					lChannels.Add(channelName, lWeakEventManager);
				}

				// Each call wraps a fresh delegate, but WeakDelegate equality on target and method
				// name makes a repeated subscription to the same event a no-op.
				lWeakEventManager.Add(new ChannelNotificationHandler(subscriber.ChannelNotification), eventNames);
			}
		}

		/// <summary>Unsubscribe from an event channel.</summary>
		///
		public static void Unsubscribe(string channelName, ISubscriber subscriber, params string[] eventNames)
		{
			lock (EventLock.Lock)
			{
				HybridDictionary lChannels = GetChannels();
				WeakEventManager lWeakEventManager = (WeakEventManager) lChannels[channelName];
				if (lWeakEventManager != null)
				{
					lWeakEventManager.Remove(new ChannelNotificationHandler(subscriber.ChannelNotification), eventNames);
					// A channel with no event entries left is dropped; a later Subscribe creates
					// it again.
					if (lWeakEventManager.Count == 0)
					{
						lChannels.Remove(channelName);
					}
				}
			}
		}

		/// <summary>
		/// With no names, WeakEventManager takes the all-events path, which removes the subscriber
		/// from every event entry on the channel, not only the all-events one.
		/// </summary>
		public static void Unsubscribe(string channelName, ISubscriber subscriber)
		{
			lock (EventLock.Lock)
			{
				HybridDictionary lChannels = GetChannels();
				WeakEventManager lWeakEventManager = (WeakEventManager) lChannels[channelName];
				if (lWeakEventManager != null)
				{
					lWeakEventManager.Remove(new ChannelNotificationHandler(subscriber.ChannelNotification));
					if (lWeakEventManager.Count == 0)
					{
						lChannels.Remove(channelName);
					}
				}
			}
		}

		public static void Publish(string channelName, IPublisher publisher, string eventName)
		{
			Publish(channelName, publisher, new ObserverEventArgs(eventName));
		}

		public static void Publish(string channelName, IPublisher publisher, string eventName, object eventValue)
		{
			Publish(channelName, publisher, new ObserverEventArgs(eventName, eventValue));
		}

		/// <summary>Publish an event over an event channel.</summary>
		///
		public static void Publish(string channelName, IPublisher publisher, ObserverEventArgs e)
		{
			// Send blocks until the context has run the delivery, so the lock is taken by the
			// delivery, not held around Send, where the context thread would wait on it.
			if (mAsyncOp != null)
			{
				// The private overload serves as the callback, with channel, publisher and
				// arguments bundled into one PublishEventArgs because the callback takes a single
				// object.
				mAsyncOp.SynchronizationContext.Send(new SendOrPostCallback(Publish), new PublishEventArgs(channelName, publisher, e));
			}
			else
			{
				Publish(new PublishEventArgs(channelName, publisher, e));
			}
		}

		/// <summary>Method called through the synchronization context to publish an event</summary>
		///
		private static void Publish(object publishArgs)
		{
			PublishEventArgs lArgs = publishArgs as PublishEventArgs;
			string lChannelName = lArgs.ChannelName;
			IPublisher lPublisher = lArgs.Publisher;
			ObserverEventArgs lEventArgs = lArgs.EventArgs;

			lock (EventLock.Lock)
			{
				WeakEventManager lEventManager = (WeakEventManager) GetChannels()[lChannelName];
				if (lEventManager != null)
				{
					// All-events handlers run first, then those for e.Name, skipping targets
					// already called; an unknown channel delivers nothing. The array order matches
					// ChannelNotification's parameters, which reflection relies on.
					lEventManager.Invoke(lEventArgs.Name, new object[] {lPublisher, lChannelName, lEventArgs});
				}
			}
		}

		internal static void RemoveObsoleteChannels()
		{
			HybridDictionary lChannels = GetChannels();
			string[] lChannelNames = new string[lChannels.Keys.Count];
			lChannels.Keys.CopyTo(lChannelNames, 0);

			for (int i = lChannelNames.GetLength(0) - 1; i > -1; i--)
			{
				string lChannelName = lChannelNames[i];
				WeakEventManager lWeakEventManager = (WeakEventManager) lChannels[lChannelName];
				// Only managers with no event entries are removed; entries holding only dead
				// delegates stay until WeakEventGC has pruned those delegates and then the empty
				// entries.
				if (lWeakEventManager != null && lWeakEventManager.Count == 0)
				{
					lChannels.Remove(lChannelName);
				}
			}
		}

		/// <summary>
		/// Looks only at the all-events entry and matches targets by reference, so the object must
		/// be the same one that subscribed, and one subscribed just for named events gives false.
		/// </summary>
		public static bool ContainsSubscriber(string channelName, ISafeSubscriber subscriber)
		{
			return ContainsSubscriber(channelName, subscriber, Constants.CAllEvents);
		}

		public static bool ContainsSubscriber(string channelName, ISafeSubscriber subscriber, string eventName)
		{
			WeakEventManager lEventManager = (WeakEventManager) GetChannels()[channelName];
			if (lEventManager == null)
			{
				return false;
			}
			return lEventManager.Contains(subscriber, eventName);
		}

		public static int GetSubscriberCount(string channelName)
		{
			return GetSubscriberCount(channelName, Constants.CAllEvents);
		}

		/// <summary>
		/// Counts live delegates in the single entry for eventName. For example, two all-events
		/// subscribers and one "Saved" subscriber give 2 by default and 1 for "Saved".
		/// </summary>
		public static int GetSubscriberCount(string channelName, string eventName)
		{
			WeakEventManager lEventManager = (WeakEventManager) GetChannels()[channelName];
			if (lEventManager != null)
			{
				return lEventManager.GetReferenceCount(eventName);
			}
			else
			{
				return 0;
			}
		}

		/// <summary>Clears all channels and thus all of their subscribers.</summary>
		///
		public static void ClearChannels()
		{
			// Only the map is emptied; each manager stays in WeakEventGC's list until its weak
			// reference dies.
			lock (EventLock.Lock)
			{
				GetChannels().Clear();
			}
		}

		/// <summary>Private class used for internal purpose in order
		/// to publish an event through a synchronization context.</summary>
		///
		private class PublishEventArgs
		{
			private string mChannelName;
			private IPublisher mPublisher;
			private ObserverEventArgs mEventArgs;

			public string ChannelName
			{
				get {return mChannelName;}
			}

			public IPublisher Publisher
			{
				get {return mPublisher;}
			}

			public ObserverEventArgs EventArgs
			{
				get {return mEventArgs;}
			}

			public PublishEventArgs(string channelName, IPublisher publisher, ObserverEventArgs e)
			{
				mChannelName = channelName;
				mPublisher = publisher;
				mEventArgs = e;
			}
		}
	}
}
