using System;
using System.Collections;
using System.Collections.Specialized;

namespace OblaVo.Observer
{
	/// <summary>
	/// Holds one WeakMulticastDelegate per event name for a single channel.
	/// </summary>
	[Serializable]
	public class WeakEventManager
	{
		/// <summary>Stores a collection of Delegates (<see cref="WeakMulticastDelegate"/>)
		/// for each EventName</summary>
		[NonSerialized]
		protected HybridDictionary mDelegates;

		/// <summary>Reference to self</summary>
		private WeakReference mWeakReference;

		/// <summary>Enable / Disable the event channel</summary>
		protected bool mEnabled = true;

		// ----- Constructors -----

		/// <summary>Constructor for WeakEventManager.</summary>
		///
		public WeakEventManager()
		{
			// Builds the self reference and registers it with WeakEventGC; the other constructor
			// runs this one first.
			mWeakReference = new WeakReference(this);
			// Under the lock, as the collector reads the list under it.
			lock (EventLock.Lock)
			{
				WeakEventGC.AddEventManager(mWeakReference);
			}
		}

		/// <summary>Constructor for WeakEventManager setting defining
		/// whether the event channel is enable by default.</summary>
		///
		public WeakEventManager(bool enabled) : this()
		{
			mEnabled = enabled;
		}

		// ----- Protected methods -----

		/// <summary>Returns the collection of multicast delegates held by this object.
		/// It instantiates a new <see cref="HybridDictionary"/> for storage.</summary>
		///
		protected HybridDictionary GetDelegates()
		{
			if (mDelegates == null)
			{
				mDelegates = new HybridDictionary();
			}
			return mDelegates;
		}

		// ----- Public methods -----

		/// <summary>All clients of this class should use this method to invoke the
		/// target functions of the delegate objects that they have added.</summary>
		///
		public void Invoke(string eventName, params object[] args)
		{
			lock (EventLock.Lock)
			{
				if (mEnabled)
				{
					Invoke(GetDelegates(), eventName, args);
				}
			}
		}

		/// <summary>Invokes the targets of the "All Events" delegates first, then the targets
		/// registered for the given event, skipping those already invoked so that no
		/// target is invoked twice.</summary>
		///
		protected void Invoke(HybridDictionary multicastDelegates, string eventName, object[] args)
		{
			// Targets reached through the all-events list are recorded so the event-specific list
			// does not call them again.
			ArrayList lTargetsInvoked = new ArrayList();

			// all events
			WeakMulticastDelegate lWeakMulticastDelegate = (WeakMulticastDelegate)
				multicastDelegates[Constants.CAllEvents];
			if (lWeakMulticastDelegate != null)
			{
				// this does the actual calling of the targeted functions
				lTargetsInvoked = lWeakMulticastDelegate.Invoke(args);
			}

			lWeakMulticastDelegate = (WeakMulticastDelegate) multicastDelegates[eventName];
			if (lWeakMulticastDelegate != null)
			{
				// this does the actual calling of the targeted functions
				lWeakMulticastDelegate.Invoke(args, lTargetsInvoked);
			}
		}

		/// <summary>This method adds a delegate to the <see cref="WeakMulticastDelegate"/> and associate
		/// it with the ALL_EVENTS constant.</summary>
		///
		/// <param name="d">The delegate to be added</param>
		///
		public void Add(Delegate d)
		{
			Add(d, Constants.CAllEvents);
		}

		/// <summary>This method adds a delegate to the <see cref="WeakMulticastDelegate"/>. The eventname
		/// determines which of these objects will be invoked when a thread triggers the event.</summary>
		///
		/// <param name="d">The delegate to be added</param>
		/// <param name="eventNames">The names of the events the delegate is added for</param>
		///
		public void Add(Delegate d, params string[] eventNames)
		{
			foreach (string lName in eventNames)
			{
				// Each event name gets its own WeakDelegate instance wrapping the same target and
				// method.
				Add(lName, new WeakDelegate(d));
			}
		}

		/// <summary>This method is the method that actually adds the delegate to the
		/// <see cref="WeakMulticastDelegate"/></summary>
		///
		/// <param name="eventName">Name of the event that is triggering the addition</param>
		/// <param name="d">A weak delegate reference to the method that is to be invoked when the event is triggered</param>
		///
		protected void Add(string eventName, WeakDelegate d)
		{
			lock (EventLock.Lock)
			{
				Add(GetDelegates(), eventName, d);
			}
		}

		/// <summary>This method is the method that actually adds the delegate to the
		/// <see cref="WeakMulticastDelegate"/></summary>
		///
		/// <param name="multicastDelegates">The collection of multicast delegates</param>
		/// <param name="eventName">Name of the event that is triggering the addition</param>
		/// <param name="d">A weak delegate reference to the method that is to be invoked when the event is triggered</param>
		///
		protected void Add(HybridDictionary multicastDelegates, string eventName, WeakDelegate d)
		{
			// create a new WeakMulticastDelegate reference for the given eventname
			WeakMulticastDelegate lWeakMulticastDelegate = (WeakMulticastDelegate) multicastDelegates[eventName];
			if (lWeakMulticastDelegate == null)
			{
				lWeakMulticastDelegate = new WeakMulticastDelegate();
				multicastDelegates.Add(eventName, lWeakMulticastDelegate);
			}

			// this adds a delegate to the weakmulticastdelegate
			lWeakMulticastDelegate.Add(d);
		}

		/// <summary>This method removes a delegate from the
		/// <see cref="WeakMulticastDelegate"/> object that is
		/// associated with All Events.</summary>
		///
		/// <param name="d">A delegate reference to the method that is being removed</param>
		///
		public void Remove(Delegate d)
		{
			Remove(d, Constants.CAllEvents);
		}

		/// <summary>This method removes a delegate from the <see cref="WeakMulticastDelegate"/> object
		/// that is associated with the given eventNames.</summary>
		///
		/// <param name="d">A delegate reference to the method that is being removed</param>
		/// <param name="eventNames">The names of the Events the delegate is removed from</param>
		///
		public void Remove(Delegate d, params string[] eventNames)
		{
			foreach (string lName in eventNames)
			{
				Remove(lName, new WeakDelegate(d));
			}
		}

		/// <summary>This method removes a delegate from the <see cref="WeakMulticastDelegate"/>.</summary>
		///
		/// <param name="eventName">The name of the Event that caused this removal</param>
		/// <param name="d">A delegate reference to the method that is being removed</param>
		///
		protected void Remove(string eventName, WeakDelegate d)
		{
			lock (EventLock.Lock)
			{
				Remove(GetDelegates(), eventName, d);
			}
		}

		/// <summary>This method removes a delegate from the <see cref="WeakMulticastDelegate"/>.</summary>
		///
		/// <param name="eventName">The name of the Event that caused this removal</param>
		/// <param name="d">A delegate reference to the method that is being removed</param>
		///
		protected void Remove(HybridDictionary multicastDelegates, string eventName, WeakDelegate d)
		{
			// Removing from the all-events name means removing the delegate from every event list.
			if (eventName.Equals(Constants.CAllEvents))
			{
				Remove(multicastDelegates, d);
				return;
			}

			// get the WeakMulticastDelegate object associated with the given EventName
			WeakMulticastDelegate lWeakMulticastDelegate = (WeakMulticastDelegate) multicastDelegates[eventName];
			if (lWeakMulticastDelegate != null)
			{
				// remove the WeakDelegate that is holding the delegate to be removed
				lWeakMulticastDelegate.Remove(d);

				// An emptied list is removed at once so Count reaches zero and the channel can be
				// dropped.
				if (lWeakMulticastDelegate.Count == 0)
				{
					multicastDelegates.Remove(eventName);
					// remove the WeakMulticastDelegate object from
					// the list of WeakEventManager's delegates
					WeakEventGC.RemoveMulticastDelegate(lWeakMulticastDelegate.WeakReference);
				}
			}

			// remove this WeakEventManager from the list of WeakEventGC's
			// eventmanagers if this WeakEventManager.delegates is empty
			if (Count == 0)
			{
				WeakEventGC.RemoveEventManager(mWeakReference);
			}
		}

		/// <summary>This method removes a delegate from ALL of the WeakMulticastDelegates stored in this
		/// WeakEventManager</summary>
		///
		/// <param name="d">A delegate reference to the method that is being removed</param>
		///
		protected void Remove(HybridDictionary multicastDelegates, WeakDelegate d)
		{
			lock (EventLock.Lock)
			{
				// clone the Keys of the multicastdelegates because we will be changing the collection
				string[] lNames = new string[multicastDelegates.Keys.Count];
				multicastDelegates.Keys.CopyTo(lNames, 0);

				for (int i = lNames.GetLength(0) - 1; i > -1; i--)
				{
					string lName = lNames[i];
					WeakMulticastDelegate lWeakMulticastDelegate = (WeakMulticastDelegate) multicastDelegates[lName];
					lWeakMulticastDelegate.Remove(d);
					if (lWeakMulticastDelegate.Count == 0)
					{
						multicastDelegates.Remove(lName);
						// remove the WeakMulticastDelegate object from
						// the list of WeakEventManager's delegates
						WeakEventGC.RemoveMulticastDelegate(lWeakMulticastDelegate.WeakReference);
					}
				}

				// remove this WeakEventManager from the list
				// of WeakEventGC's eventmanagers if this
				// WeakEventManager.delegates is empty
				if (Count == 0)
				{
					WeakEventGC.RemoveEventManager(mWeakReference);
				}
			}
		}

		/// <summary>This method is used by the Channel class to clear all of
		/// the delegates stored here</summary>
		///
		public void Clear()
		{
			lock (EventLock.Lock)
			{
				Clear(GetDelegates());
			}
		}

		/// <summary>This method is used by the Channel class to clear all of
		/// the delegates stored here</summary>
		///
		/// <param name="multicastDelegates">The collection of multicast delegates</param>
		///
		protected void Clear(HybridDictionary multicastDelegates)
		{
			// Each list is emptied before the dictionary is cleared; they stay in WeakEventGC's
			// list until collected.
			foreach (WeakMulticastDelegate d in multicastDelegates.Values)
			{
				d.Clear();
			}

			multicastDelegates.Clear();
		}

		/// <summary>Internal method for removing obsolete multicast delegates
		/// Called by EventGC only.</summary>
		///
		protected internal void RemoveObsoleteMulticastDelegates()
		{
			RemoveObsoleteMulticastDelegates(GetDelegates());
		}

		/// <summary>Internal method for removing obsolete multicast delegates
		/// Called by EventGC only.</summary>
		///
		/// <param name="multicastDelegates">The collection of multicast delegates</param>
		///
		protected void RemoveObsoleteMulticastDelegates(HybridDictionary multicastDelegates)
		{
			// collect the keys of the delegates
			String[] lEvents = new string[multicastDelegates.Keys.Count];
			multicastDelegates.Keys.CopyTo(lEvents, 0);

			// modify the delegates one entry at a time
			for (int i = lEvents.GetLength(0) - 1; i > -1; i--)
			{
				string lEvent = lEvents[i];
				WeakMulticastDelegate lWeakMulticastDelegate = (WeakMulticastDelegate) multicastDelegates[lEvent];

				// remove the esmpty multicastdelegates
				if (lWeakMulticastDelegate.Count == 0)
				{
					multicastDelegates.Remove(lEvent);
					// remove the WeakMulticastDelegate object from
					// the list of WeakEventManager's delegates
					WeakEventGC.RemoveMulticastDelegate(lWeakMulticastDelegate.WeakReference);
				}
			}

			// remove this WeakEventManager from the list of WeakEventGC's
			// eventmanagers if this WeakEventManager.delegates is empty
			if (Count == 0)
			{
				WeakEventGC.RemoveEventManager(mWeakReference);
			}
		}

		// ----- Properties -----
		/// <summary>Enable or disable the event channel</summary>
		///
		public bool Enabled
		{
			get {return mEnabled;}
			set {mEnabled = value;}
		}

		protected internal WeakReference WeakReference
		{
			get {return mWeakReference;}
		}

		/// <summary>Returns the number of references in this event manager</summary>
		///
		public int Count
		{
			get
			{
				lock (EventLock.Lock)
				{
					// Counts event lists, not subscribers, so a list of only dead delegates still
					// counts.
					return GetDelegates().Count;
				}
			}
		}

		/// <summary>Return true if the given object is a subscriber of the given channel</summary>
		///
		public bool Contains(object objToFind)
		{
			return Contains(objToFind, Constants.CAllEvents);
		}

		public bool Contains(object objToFind, string eventName)
		{
			HybridDictionary lDelegates = GetDelegates();
			WeakMulticastDelegate lMulticastDelegate = (WeakMulticastDelegate) lDelegates[eventName];
			if (lMulticastDelegate == null)
			{
				return false;
			}
			else
			{
				return lMulticastDelegate.ContainsTarget(objToFind);
			}
		}

		public int GetReferenceCount(string eventName)
		{
			int lCount = 0;
			WeakMulticastDelegate lMulticastDelegate = (WeakMulticastDelegate) GetDelegates()[eventName];
			if (lMulticastDelegate != null)
			{
				// Counts only live targets; dead entries still in the list are excluded.
				lCount += lMulticastDelegate.LiveCount;
			}
			return lCount;
		}
	}
}
