using System;
using System.ComponentModel;
using System.Collections;
using System.Configuration;
using System.Threading;

namespace OblaVo.Observer
{
	public class WeakEventGC
	{
		/// <summary>Number of milliseconds to sleep in between garbage collections</summary>
		private const long CGarbageCollectionInterval = 10000;

		/// <summary>An arraylist of references to <see cref="WeakMulticastDelegate"/> objects</summary>
		private static ArrayList mMulticastDelegates;

		/// <summary>An arraylist of references to <see cref="WeakEventManager"/> objects</summary>
		private static ArrayList mEventManagers;

		/// <summary>A <see cref="BackgroundWorker"/> that drives the background garbage collection</summary>
		private static BackgroundWorker mBackgroundWorker;

		/// <summary>Starts the background garbage collection unless the application
		/// is configured to run as a server.</summary>
		static WeakEventGC()
		{
            try
            {
                // A missing setting makes value null and ToLower throws, which is caught so the
                // collector still starts.
                string value = ConfigurationManager.AppSettings["Location"];
                // Any casing of "server" disables background collection, leaving dead
                // subscriptions until explicit removal.
                if (value.ToLower() == "server")
                    return;
            }
            catch (NullReferenceException)
            {
            }
            
            // start the background worker and manager garbage collection of Observer resources
            Worker.RunWorkerAsync(CGarbageCollectionInterval);
		}

		/// <summary>Gets an ArrayList that stores <see cref="System.WeakReference"/>s to
		/// <see cref="WeakMulticastDelegate"/>s</summary>
		///
		private static ArrayList MulticastDelegates
		{
			get
			{
				if (mMulticastDelegates == null)
				{
					mMulticastDelegates = new ArrayList();
				}
				return mMulticastDelegates;
			}
		}

		/// <summary>Gets an ArrayList that stores <see cref="System.WeakReference"/>s to
		/// <see cref="WeakEventManager"/>s</summary>
		///
		private static ArrayList EventManagers
		{
			get
			{
				if (mEventManagers == null)
				{
					mEventManagers = new ArrayList();
				}
				return mEventManagers;
			}
		}

		/// <summary>This is the BackgroundWorker that will perform the garbage collection</summary>
		///
		private static BackgroundWorker Worker
		{
			get
			{
				if (mBackgroundWorker == null)
				{
					mBackgroundWorker = new BackgroundWorker();
					mBackgroundWorker.DoWork +=
						new DoWorkEventHandler(BackgroundWorkerDoWork);
				}
				return mBackgroundWorker;
			}
		}

		/// <summary>Adds a WeakReference to the WeakMulticastDelegate storage</summary>
		///
		internal static void AddMulticastDelegate(WeakReference w)
		{
			Add(MulticastDelegates, w);
		}

		/// <summary>Adds a WeakReference to the WeakEventManager storage</summary>
		///
		internal static void AddEventManager(WeakReference w)
		{
			Add(EventManagers, w);
		}

		/// <summary>Adds a WeakReference to the ArrayList that stores the references</summary>
		///
		private static void Add(ArrayList list, WeakReference w)
		{
			// WeakReference uses reference equality, so only the same instance counts as a
			// duplicate.
			if (!list.Contains(w))
			{
				list.Add(w);
			}
		}

		/// <summary>Removes a WeakReference from the WeakMulticastDelegate storage</summary>
		///
		internal static void RemoveMulticastDelegate(WeakReference w)
		{
			Remove(MulticastDelegates, w);
		}

		/// <summary>Removes a WeakReference from the WeakEventManager storage</summary>
		///
		internal static void RemoveEventManager(WeakReference w)
		{
			Remove(EventManagers, w);
		}

		/// <summary>Removes a WeakReference from the ArrayList that stores the references</summary>
		///
		private static void Remove(ArrayList list, WeakReference w)
		{
			if (list.Contains(w))
			{
				list.Remove(w);
			}
		}

		/// <summary>The function that is executed asynchronously to perform garbage collection</summary>
		///
		private static void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker lWorkerThread = sender as BackgroundWorker;

			int lGcInterval = Convert.ToInt32(e.Argument);
			e.Result = null;

			bool lContinue = true;
			// The flag is never cleared, so the loop keeps running even after a cancellation is
			// requested.
			while (lContinue)
			{
				if (lWorkerThread.CancellationPending)
				{
					e.Cancel = true;
				}
				else
				{
					DoGarbageCollection();
					Thread.Sleep(lGcInterval);
				}
			}
		}

		/// <summary>Performs the garbage collection of the MulticastDelegates and EventManagers collections</summary>
		///
		private static void DoGarbageCollection()
		{
			// Order matters: dead delegates are pruned first so the multicast lists they empty can
			// be removed next, then the channels those removals empty.
			CollectDelegates();
			CollectMulticastDelegates();
			CollectEventManagers();
		}

		/// <summary>Collects the dead delegates for each of the <see cref="WeakMulticastDelegate"/>s.</summary>
		///
		private static void CollectDelegates()
		{
			ArrayList lMulticastDelegates = MulticastDelegates;
			for (int i = lMulticastDelegates.Count - 1; i > -1; i--)
			{
				// The lock is taken per item so publishers are blocked only briefly between steps.
				lock (EventLock.Lock)
				{
					// Items removed while the lock was free shorten the list.
					if (i >= lMulticastDelegates.Count)
						continue;
					WeakReference lItem = (WeakReference) lMulticastDelegates[i];
					// The target is read once, as it may be collected between two reads.
					WeakMulticastDelegate lMulticastDelegate = (WeakMulticastDelegate) lItem.Target;

					if (lMulticastDelegate != null)
					{
						// tell each multicast delegate to remove any dead weak delegates in it
						lMulticastDelegate.RemoveObsoleteDelegates();
					}
					else
					{
						// since this multicast delegate is no longer needed, remove it
						lMulticastDelegates.RemoveAt(i);
					}
				}
			}
		}

		/// <summary>Collects the unused multicast delegates (i.e. no more subscribers or delegates) for each
		/// of the <see cref="WeakEventManager"/>s.</summary>
		///
		private static void CollectMulticastDelegates()
		{
			// Iterates backwards so RemoveAt does not shift items still to be visited.
			for (int i = EventManagers.Count - 1; i > -1; i--)
			{
				lock (EventLock.Lock)
				{
					if (i >= EventManagers.Count)
						continue;
					WeakReference lItem = (WeakReference) EventManagers[i];
					WeakEventManager lEventManager = (WeakEventManager) lItem.Target;

					if (lEventManager != null)
					{
						// tell each event manager that holds onto multicast delegates to remove any
						// unused multicast delegates
						lEventManager.RemoveObsoleteMulticastDelegates();
					}
					else
					{
						// since this event manager is no longer needed, remove it
						EventManagers.RemoveAt(i);
					}
				}
			}
		}

		/// <summary>Removes the obsolete event channels</summary>
		///
		private static void CollectEventManagers()
		{
			// Under EventLock.Lock, as Subscribe adds to the channel it finds under it.
			lock (EventLock.Lock)
			{
				EventChannels.RemoveObsoleteChannels();
			}
		}	// end of CollectEventManagers()
	}
}
