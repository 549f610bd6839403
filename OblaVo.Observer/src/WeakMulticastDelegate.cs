using System;
using System.Collections;

namespace OblaVo.Observer
{
	/// <summary>
	/// A list of weak delegates for one event name; each instance registers itself with WeakEventGC
	/// on creation.
	/// </summary>
	[Serializable]
	public class WeakMulticastDelegate : IEnumerable
	{
		/// <summary>Reference to self</summary>
		private WeakReference mWeakReference;

		/// <summary>This is the collection of Weak Delegates</summary>
		private ArrayList mDelegates;

		// ----- Constructor -----

		/// <summary>Constructor for <see cref="WeakMulticastDelegate"/>.</summary>
		///
		public  WeakMulticastDelegate()
		{
			mWeakReference = new WeakReference(this);
			WeakEventGC.AddMulticastDelegate(mWeakReference);
		}

		// ----- Protected methods -----

		/// <summary>Use this method to return the <see cref="ArrayList"/> that
		/// is storing the <see cref="WeakDelegate"/>s.  This instantiates the
		/// <see cref="ArrayList"/> when needed</summary>
		///
		private ArrayList GetDelegates()
		{
			if (mDelegates == null)
			{
				mDelegates = new ArrayList();
			}
			return mDelegates;
		}

		// ----- Internal methods -----

		/// <summary>This is the method that calls or invokes the target function
		/// whose address is contained in the <see cref="WeakDelegate"/></summary>
		///
		/// <param name="args">the parameters for the target function</param>
		///
		public ArrayList Invoke(object[] args, ArrayList targetsToSkip)
		{
			ArrayList lInvokedTargets = new ArrayList();
			ArrayList lDelegates = GetDelegates();
			// Backwards iteration lets dead entries be removed during the same pass; subscribers
			// run newest first.
			for (int i = lDelegates.Count - 1; i > -1; i--)
			{
				WeakDelegate lWeakDelegate = (WeakDelegate) lDelegates[i];
				if (IsAlive(lWeakDelegate))
				{
					// Skipping compares by target object, so another method of an already invoked
					// target is skipped too.
					if (targetsToSkip == null || !targetsToSkip.Contains(lWeakDelegate.Target))
					{
						lWeakDelegate.Invoke(args);
						lInvokedTargets.Add(lWeakDelegate.Target);
					}
				}
				else
				{
					Remove(lWeakDelegate);
				}
			}

			return lInvokedTargets;
		}

		public ArrayList Invoke(object[] args)
		{
			return Invoke(args, null);
		}

		/// <summary>Accessor method that returns true if the given <see cref="WeakDelegate"/>
		/// is still alive and false otherwise</summary>
		///
		private bool IsAlive(WeakDelegate d)
		{
			return d.IsAlive;
		}

		/// <summary>Add a new <see cref="WeakDelegate"/> to this object's collection</summary>
		///
		public void Add(WeakDelegate d)
		{
			ArrayList lDelegates = GetDelegates();
			// Uses WeakDelegate.Equals, so the same target and method is stored once.
			if (!lDelegates.Contains(d))
			{
				lDelegates.Add(d);
			}
		}

		/// <summary>Remove a <see cref="WeakDelegate"/> from this object's collection</summary>
		///
		public void Remove(WeakDelegate d)
		{
			ArrayList lDelegates = GetDelegates();
			if (lDelegates.Contains(d))
			{
				lDelegates.Remove(d);
			}
		}

		/// <summary>This clears the internal store</summary>
		///
		public void Clear()
		{
			GetDelegates().Clear();
		}

		// ----- Properties -----
		/// <summary>Count of how many references are in this <see cref="WeakMulticastDelegate"/></summary>
		///
		public int Count
		{
			get {return GetDelegates().Count;}
		}

		/// <summary>Gets self reference</summary>
		///
		public WeakReference WeakReference
		{
			get {return mWeakReference;}
		}

		/// <summary>Gets the enumerator from the collection</summary>
		///
		public IEnumerator GetEnumerator()
		{
			return GetDelegates().GetEnumerator();
		}

		/// <summary>Internal method for removing obsolete delegates.
		/// Called by EventGC only.</summary>
		///
		protected internal void RemoveObsoleteDelegates()
		{
			ArrayList lDelegates = GetDelegates();
			// Remove the obsolete delegates
			for (int i = lDelegates.Count - 1; i > -1; i--)
			{
				WeakDelegate lWeakDelegate = (WeakDelegate) lDelegates[i];
				if (!IsAlive(lWeakDelegate))
				{
					lDelegates.RemoveAt(i);
				}
			}
		}

		/// <summary>Tests for the existance of the given object in the collection</summary>
		///
		internal bool ContainsTarget(object target)
		{
			foreach (WeakDelegate lWeakDelegate in GetDelegates())
			{
				// Reference comparison; a collected target reads as null, so passing null matches
				// any dead entry.
				if (System.Object.ReferenceEquals(lWeakDelegate.Target, target))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>Get the number of alive references.</summary>
		///
		internal int LiveCount
		{
			get
			{
				int lCount = 0;
				foreach (WeakDelegate lWeakDelegate in GetDelegates())
				{
					if (IsAlive(lWeakDelegate))
					{
						lCount++;
					}
				}
				return lCount;
			}
		}
	}
}
