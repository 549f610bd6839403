using System;

namespace OblaVo.Bacchus.ServiceClient
{
	#region GeneralCacheClient 
    /// <summary>
	/// General Cache Client 
	/// </summary>
    public sealed class GeneralCacheClient : IDisposable
	{
		/// <summary>
		/// Singleton Method for getting reference to Cache Client
		/// </summary>
		/// <returns>GeneralCache client instance</returns>
		public static GeneralCacheClient GetInstance()
		{
			// Double-checked locking on a volatile field, so the unlocked read never returns a
			// half-built instance.
			if (instance == null)
			{
                lock (padlock)
				{
					if (instance == null)
						instance = new GeneralCacheClient();	 
				}
			}
			return instance;
		}

		public static void DisposeInstance()
		{
			// Dispose clears the static reference itself, so a later GetInstance creates a new
			// client.
			lock (padlock)	
			{
				if (instance != null)
					instance.Dispose();
			}
		}

		/// <summary>
		/// Dispose method
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Singleton class variable
		/// </summary>
		private static volatile GeneralCacheClient instance;
		private static object padlock = new object();

		#region Private Members

		#region private contructor
        /// <summary>
        /// No state; every call goes through the default application server proxy.
        /// </summary>
        private GeneralCacheClient()
        {
        }

		#endregion

		#region private Dispose Methods

		private bool mDisposed = false;

		/// <summary>
		/// Private rather than protected because the class is sealed. With disposing false
		/// (finalizer), nothing is touched.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!this.mDisposed)
			{
				if (disposing)
				{
					if (instance != null)
						instance = null;
				}
			}
			mDisposed = true;
		}

		~GeneralCacheClient()
		{
			Dispose(false);
		}
		
		#endregion	

		#endregion

		#region Public Methods

		#region public Contains
		/// <summary>
		/// To check whether the cache contains the object tied to the key
		/// </summary>
		/// <param name="key">key to check in the cache</param>
		/// <returns>true if the object is cached else false</returns>
		public bool Contains(string key)
		{
            // Each member fetches the cache server anew from DefaultInstance, so calls still work
            // after that proxy is disposed and rebuilt.
            return ApplicationServerClientProxy.DefaultInstance().GetGeneralCacheServer().Contains(key);
		}
		#endregion

		#region public Add
		 /// <summary>
		/// Add method for adding cache object tied to the key to the cache
		 /// </summary>
		 /// <param name="key">key</param>
		 /// <param name="val">value</param>
		 public void Add(string key, object val)
		{
            ApplicationServerClientProxy.DefaultInstance().GetGeneralCacheServer().Add(key, val);
		}
		#endregion

		#region public GetVal
		/// <summary>
		/// GetVal method to retrieve the object from the cache tied to the key
		/// </summary>
		/// <param name="key">key</param>
		/// <returns>object tied to key</returns>
		public object GetVal(string key)
		{
            return ApplicationServerClientProxy.DefaultInstance().GetGeneralCacheServer().GetVal(key);    
		}
		#endregion
		#endregion

	}
	#endregion
}
