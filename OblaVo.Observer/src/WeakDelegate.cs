using System;
using System.Reflection;

namespace OblaVo.Observer
{
	/// <summary>
	/// Holds the target weakly plus the method (or its name), invoking by reflection so the
	/// subscription does not keep the target alive.
	/// </summary>
	[Serializable]
	public class WeakDelegate
	{
		/// <summary>Weak reference to the target object</summary>
		protected WeakReference mWeakRef;

		/// <summary>The target's Hashcode</summary>
		protected int mTargetHashCode;

		/// <summary>The name of the method to invoke</summary>
		protected string mMethodName = string.Empty;

		/// <summary>The delegate's method; null when made from a method name</summary>
		protected MethodInfo mMethod;

		// ----- Constructors -----

		/// <summary>Initialize a WeakDelegate based on a regular Delegate</summary>
		///
		/// <param name="d">The regular Delegate</param>
		///
		public WeakDelegate(System.Delegate d)
		{
			// Requires an instance delegate; a static method has a null target and the hash lookup
			// below throws.
			mWeakRef     = new WeakReference(d.Target);
			// Hash is cached at creation so GetHashCode stays usable after the target is
			// collected.
			mTargetHashCode = mWeakRef.Target.GetHashCode();
			mMethodName  = d.Method.Name;
			mMethod      = d.Method;
		}

		/// <summary>Initialize a WeakDelegate based on a target object and a method name</summary>
		///
		/// <param name="target">The target object</param>
		/// <param name="methodName">The target method's name</param>
		///
		public WeakDelegate(object target, string methodName)
		{
			mWeakRef     = new WeakReference(target);
			mTargetHashCode = mWeakRef.Target.GetHashCode();
			mMethodName  = methodName;
		}

		// ----- Methods -----

		/// <summary>Invokes the target method defined by the delegate</summary>
		///
		/// <param name="args">Arguments to pass to the target method</param>
		///
		public void Invoke(object[] args)
		{
			// A delegate's method is called as it is, so an explicit interface implementation of a
			// base class is reached; by name, a same-named overload is chosen by argument types.
			// Throws if the target has already been collected.
			if (mMethod != null)
			{
				mMethod.Invoke(mWeakRef.Target, args);
				return;
			}
			mWeakRef.Target.GetType().InvokeMember(mMethodName,
				BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance,
				null, mWeakRef.Target, args);
		}

		// ----- Properties -----

		/// <summary>Gets the target object from the WeakReference</summary>
		///
		public object Target
		{
			get {return mWeakRef.Target;}
		}

		public string TargetToString
		{
			get {return mWeakRef.Target.ToString();}
		}

		public string TargetTypeFullName
		{
			get {return mWeakRef.Target.GetType().FullName;}
		}

		/// <summary>True if the WeakReference is alive; false otherwise</summary>
		///
		public bool IsAlive
		{
			get {return mWeakRef.IsAlive;}
		}

		/// <summary>Tests reference equality of the targets and equality of the method names</summary>
		///
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			WeakDelegate lWeakDelegate = (WeakDelegate) obj;
			// Two delegates whose targets are both collected compare equal when their method names
			// match, since both targets are null.
			return System.Object.ReferenceEquals(lWeakDelegate.Target, mWeakRef.Target) &&
				   mMethodName.Equals(lWeakDelegate.mMethodName);
		}

		/// <summary>Computes a hash code for this object</summary>
		///
		public override int GetHashCode()
		{
			if (mWeakRef != null && mWeakRef.IsAlive && mWeakRef.Target != null)
			{
				// Refreshes the cached hash while alive; once dead the last cached value is kept
				// so list lookups still work.
				mTargetHashCode = mWeakRef.Target.GetHashCode();
			}

			// Combines target and method hashes through their text, e.g. 12 and 34 hash the string
			// "1234".
			return (mTargetHashCode.ToString() + mMethodName.GetHashCode().ToString()).GetHashCode();
		}
	}
}
