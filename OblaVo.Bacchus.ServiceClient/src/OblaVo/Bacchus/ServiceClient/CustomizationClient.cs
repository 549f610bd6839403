/*
 * Provides one process-wide object for reading customised labels, display paths and per-culture
 * customisation tables, and for clearing that cache. It holds no server reference of its own: each
 * method fetches ApplicationServerClientProxy.DefaultInstance() and its customization server at
 * call time. So after the default proxy is disposed, the next call builds a new one. The NoSession
 * methods take a connection ID in place of a session ID.
 */
using System;
using System.Collections;

namespace OblaVo.Bacchus.ServiceClient
{
	public class CustomizationClient : IDisposable
	{
        /// <summary>
        /// Singleton class
        /// </summary>
        public static CustomizationClient GetInstance()
        {
            // This uses the same double-checked locking as the proxy: the lock is taken only while
            // the instance is null, and the recheck makes two racing threads create one object.
            if (instance == null)
            {
                lock (padlock)
                {
                    if (instance == null)
                        instance = new CustomizationClient();
                }
            }
            return instance;
        }

        private static volatile CustomizationClient instance = null;
        private static object padlock = new object();

        private CustomizationClient()
		{
		}

		public string GetDisplayPath(string sessionID, string path, string culture)
		{
			return ApplicationServerClientProxy.DefaultInstance().GetCustomizationServer().GetDisplayPath(sessionID,path, culture);
		}

		public string GetLabel(string sessionID, string path, string culture, bool isMetadataPath)
		{
			return ApplicationServerClientProxy.DefaultInstance().GetCustomizationServer().GetLabel(sessionID, path, culture, isMetadataPath);
		}

        public string GetLabelNoSession(string connectionID, string path, string culture, bool isMetadataPath)
        {
            return ApplicationServerClientProxy.DefaultInstance().GetCustomizationServer().GetLabelNoSession(connectionID, path, culture, isMetadataPath);
        }

		/// <summary>
		/// This takes a connection string rather than a session ID and passes both arguments
		/// through unchanged.
		/// </summary>
		public void ClearCache(string connectionString, string culture)
		{
			ApplicationServerClientProxy.DefaultInstance().GetCustomizationServer().ClearCache(connectionString, culture);
		}

		/// <summary>
		/// This forwards to GetCustomisations and returns the Hashtable the server gives for that
		/// session and culture.
		/// </summary>
		public System.Collections.Hashtable GetCultureCache(string sessionID, string culture)
		{
			return ApplicationServerClientProxy.DefaultInstance().GetCustomizationServer().GetCustomisations(sessionID, culture);
		}

        public System.Collections.Hashtable GetCultureCacheNoSession(string connectionID, string culture)
        {
            return ApplicationServerClientProxy.DefaultInstance().GetCustomizationServer().GetCustomisationsNoSession(connectionID, culture);
        }

		#region Dispose Pattern

        private bool mDisposed = false;
	    public void Dispose()
        {
            // must be done this way as we can dispose in the finalizer or from the outside.
            // remember we can't have two finalizers (one in the destructor and one in the dispose method.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clearing the static field on explicit disposal makes GetInstance create a new client
        /// next time. The methods never read mDisposed, so a disposed client still forwards calls.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.mDisposed)
            {
                if (disposing)
                {
                    //destroy static ref
                    if (instance != null)
                        instance = null;
                }//endif
            }//endif
            mDisposed = true;
        }//end dispose

        ~CustomizationClient()
        {
            Dispose(false);
        }
		#endregion

    }
}
