/*
 * Gives client code one shared gateway to the application server, chosen once at construction from
 * the app settings: either a .NET Remoting proxy at a tcp endpoint or an object loaded in-process
 * from BacchusServer.dll. DefaultInstance creates the single instance lazily under a lock.
 * DisposeDefaultInstance or Dispose clears the static reference, so the next DefaultInstance call
 * builds a fresh gateway. The remaining members pass their arguments to the held
 * IApplicationServer, and the login variants fill in nulls. The customization client reaches its
 * sub-server through this gateway on every call.
 */
using System;
using System.Net;
using System.IO;
using System.Reflection;
using System.Collections.Specialized;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Configuration;
using OblaVo.Bacchus.BusinessObjects.Security;
using Licencing = OblaVo.Bacchus.BusinessObjects.Security.Licencing;
using OblaVo.Bacchus.Security.Common;

namespace OblaVo.Bacchus.ServiceClient
{	
	public class ApplicationServerClientProxy : IDisposable
	{
		/// <summary>
		/// Double-checked locking: the outer null test avoids taking the lock once the instance
		/// exists. The inner test, inside the lock, stops two threads that both saw null from each
		/// building a proxy. If the constructor throws, the field stays null and a later call tries
		/// again.
		/// </summary>
		public static ApplicationServerClientProxy DefaultInstance()
		{
		    if (mDefaultInstance == null) // on 99.9% of all calls, simply returns instance
		    {
                lock (mStaticLock)
		        {
                    if (mDefaultInstance == null)	 {
                        mDefaultInstance = new ApplicationServerClientProxy();
                    }
                }
		    }
		    return mDefaultInstance;
		}

		/// <summary>
		/// This takes the same lock as DefaultInstance, so disposal cannot interleave with
		/// creation. The second assignment clears the field even when that instance had already
		/// been disposed, because Dispose then skips its own clearing.
		/// </summary>
		public static void DisposeDefaultInstance()
		{
		    lock (mStaticLock)	
			{
			    if (mDefaultInstance != null) {
			        mDefaultInstance.Dispose();
			        mDefaultInstance = null;
			    }
			}
		}
		
		private static object mStaticLock = new object();
		/// <summary>
		/// The field is volatile so that a thread reading it outside the lock sees the fully
		/// published instance.
		/// </summary>
		private static volatile ApplicationServerClientProxy mDefaultInstance = null;
		
		private IApplicationServer mApplicationServer;

		private ApplicationServerClientProxy()
		{
			// The remote service is the default: a missing UseService setting, or a value that
			// bool.Parse rejects with FormatException, keeps true.
			bool useService = true;

			try {
				string setting = ConfigurationManager.AppSettings["UseService"];
				if (setting != null) 
				    useService = bool.Parse(setting);
			} catch (FormatException) {
				// ignore.
			}
			
			if (useService) {
				// Using the service to access the SecurityServer....
				string host = ConfigurationManager.AppSettings["ServiceEndpoint"];
				if (host == null) host = string.Empty;

				object service = Activator.GetObject(typeof(IApplicationServer), "tcp://" + host + "/ApplicationServerProxy");
				if (service != null) 
				    mApplicationServer = (IApplicationServer)service;

				if (service == null) {
                    throw new WebException("Could not connect to server: " + "tcp://" + host + "/ApplicationServerProxy");
				}
			} else {
				// Not using the service....
				try {
					// BacchusServer.dll is resolved in the folder of this assembly's CodeBase, so
					// it must sit beside the client assembly. Any load, creation or cast failure
					// is rethrown as an ApplicationException that wraps the cause.
					string location = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
					string absoluteName = Path.Combine(location, "BacchusServer.dll");

					Assembly assembly = Assembly.LoadFrom(absoluteName);
					object instance = assembly.CreateInstance(@"OblaVo.Bacchus.Server.ApplicationServerProxy");
					if (instance != null) 
					    mApplicationServer = (IApplicationServer)instance;
				} catch (Exception e) {
					// Can't create it....
					string msg = "The Type OblaVo.Bacchus.Server.SecurityServer could not be loaded from BacchusServer.dll by "
						+ "OblaVo.Bacchus.ServiceClient. Check the UseService flag is set to true.";
					throw new ApplicationException(msg, e);
				}
			}
		}

		/// <summary>
		/// This flag is set by both Dispose paths; once it is true, later Dispose(true) calls skip
		/// the clearing.
		/// </summary>
		private bool mDisposed = false;
	    public void Dispose()
		{
			// must be done this way as we can dispose in the finalizer or from the outside.
			// remember we can't have two finalizers (one in the destructor and one in the dispose method.
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Only the explicit path clears the static reference and the server field; the finalizer
		/// path only sets the flag. The constructor is private and only DefaultInstance creates
		/// instances, so the static field here is either this instance or already null.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.mDisposed) {
				if (disposing) {
					// destroy static ref so a new one would be created if needed.
					if (mDefaultInstance != null) {
					    mDefaultInstance = null;
                    }

					// After this, forwarded calls on this object have no server behind them, so
					// callers must go back to DefaultInstance.
					mApplicationServer = null;
				}//endif
			}//endif
			mDisposed = true;
		}
		~ApplicationServerClientProxy()
		{
			Dispose(false);
		}

		#region IApplicationServer Members

		/// <summary>
		/// Members in this region match IApplicationServer by name and pass arguments, out
		/// parameters and results straight through. The class itself declares only IDisposable, so
		/// it is not an IApplicationServer.
		/// </summary>
		public void DropSession(string sessionID, DropSessionReason reason, ServiceCallerArgs args)
		{
			mApplicationServer.DropSession(sessionID, reason, args);
		}

		public SessionInfo GetSessionInfo(string sessionID)
		{
			return mApplicationServer.GetSessionInfo(sessionID);
		}

		public void KeepSessionAlive(string sessionID, ClientType clientType)
		{
			mApplicationServer.KeepSessionAlive(sessionID, clientType);
		}

        /// <summary>
        /// The three overloads forward to the matching server overloads. The caller's argument
        /// types pick between a user name, a user name with an alias flag, or a numeric user ID.
        /// </summary>
        public bool HasActiveSession(string userName, string connectionID, ClientType clientType)
        {
            return mApplicationServer.HasActiveSession(userName, connectionID, clientType);
        }

        public bool HasActiveSession(string userName, bool isADAlias, string connectionID, ClientType clientType)
        {
            return mApplicationServer.HasActiveSession(userName, isADAlias, connectionID, clientType);
        }

        public bool HasActiveSession(int userID, string connectionID, ClientType clientType)
        {
            return mApplicationServer.HasActiveSession(userID, connectionID, clientType);
        }

		public ArrayList GetLoginAvailabiltyInfo(out DateTime expiryDate) {
			return mApplicationServer.GetLoginAvailabiltyInfo(out expiryDate);
		}

		public string[] LoggedInSessions
		{
			get { return mApplicationServer.LoggedInSessions; }
		}

		/// <summary>
		/// The sub-server accessors return whatever object the server hands back on each call;
		/// nothing is cached here.
		/// </summary>
		public ISecurityServer GetSecurityServer()
		{
			return mApplicationServer.GetSecurityServer();
		}

		public ICustomizationServer GetCustomizationServer()
		{
			return mApplicationServer.GetCustomizationServer();
		}

        public IMetadataServer GetMetadataServer()
        {
            return mApplicationServer.GetMetadataServer();
        }

		public IGeneralCacheServer GetGeneralCacheServer()
		{
			return mApplicationServer.GetGeneralCacheServer();
		}

        public IActiveDirectoryUserInfo GetActiveDirectoryUserInfo(string accountName)
        {
            return mApplicationServer.GetActiveDirectoryUserInfo(accountName);
        }

		public ServicedConnectionInfo GetConnection(string displayInfo)
		{
			return mApplicationServer.GetConnection(displayInfo);
		}

		public string Version
		{
			get { return mApplicationServer.Version; }
		}

		/// <summary>
		/// This is the login that takes a password hash. LoginAD and LoginLDAD below call this same
		/// server Login with some arguments set to null.
		/// </summary>
		public AuthenticationInfo Login(string windowsIdentityName, string userName, string passwordHash, 
            string dbName, ServiceCallerArgs args)
		{
			return mApplicationServer.Login(windowsIdentityName, userName, passwordHash, dbName, args);
		}

		public AuthenticationInfo LoginAD(string windowsIdentityName, string dbName, ServiceCallerArgs args)
		{
			// The user name and password hash are passed as null, so only windowsIdentityName,
			// dbName and args carry values.
			return mApplicationServer.Login(windowsIdentityName, null, null, dbName, args);
		}

        public AuthenticationInfo LoginLDAD(string windowsIdentityName, string password,
		    string dbName, ServiceCallerArgs args)
		{
			// The user name is null, and the given password goes unchanged into the passwordHash
			// position.
			return mApplicationServer.Login(windowsIdentityName, null, password, dbName, args);
		}

		public SignatureAuthenticationInfo AuthenticateSignature(string connectionID, string username, string password, ServiceCallerArgs args)
		{
			return mApplicationServer.AuthenticateSignature(connectionID, username, password, args);
		}

		public void UpdateSettings(string connectionID, IServerSettings updatedSettings)
		{
			mApplicationServer.UpdateSettings(connectionID, updatedSettings);
		}

		public ListDictionary GetSignaturePoints(string connectionID)
		{
			return mApplicationServer.GetSignaturePoints(connectionID);
		}

		public void UpdateSignaturePoint(string connectionID, SignaturePointInfo info)
		{ 
			mApplicationServer.UpdateSignaturePoint(connectionID, info);
		}

		/// <summary>
		/// The out values are exactly those set by the server call.
		/// </summary>
		public void GetAuditLogSettings(string connectionID, out bool isInstalled, out string connectionString, out string dbType)
		{
			mApplicationServer.GetAuditLogSettings(connectionID, out isInstalled, out connectionString, out dbType);
		}

		public void GetFDALicenceFeatures(out bool isSignatureFeatureInstalled, out bool isUserLockOutFeatureInstalled, out bool isSessionTimeOutFeatureInstalled)
		{
			mApplicationServer.GetFDALicenceFeatures(out isSignatureFeatureInstalled, out isUserLockOutFeatureInstalled, out isSessionTimeOutFeatureInstalled);
		}

		public void UpdateIncidentReactionTime(string connectionID, int reactionTime, int reactionTimeUnit)
		{
			mApplicationServer.UpdateIncidentReactionTime(connectionID, reactionTime, reactionTimeUnit);
		}

		public void GetIncidentReactionTime(string connectionID, out int reactionTime, out int reactionTimeUnit)
		{
			mApplicationServer.GetIncidentReactionTime(connectionID, out reactionTime, out reactionTimeUnit);
		}

		public Licencing.LicenceDetails GetCurrentLicenceDetails()
		{
			return mApplicationServer.GetCurrentLicenceDetails();
		}

	    public List<Licencing.DbLicenceAllocation> GetDatabaseLicenceAllocations()
	    {
	        return mApplicationServer.GetDatabaseLicenceAllocations();
	    }

		public bool IsFeatureEnabled(BooleanKeyType featureType)
		{
			return mApplicationServer.IsFeatureEnabled(featureType);
		}

		public bool OccurrenceRoutingEnabled(string connectionID)
		{
			return mApplicationServer.OccurrenceRoutingEnabled(connectionID);
		}

		public int GetOccurrenceCatchAllUserID(string connectionID)
		{
			// This forwards to the server's GetCatchAllUserID; the Occurrence prefix exists only
			// in this client-side name.
			return mApplicationServer.GetCatchAllUserID(connectionID);
		}

		public OccurrenceDynamicFieldInfo[] GetDynamicFields(string connectionID)
		{
			return mApplicationServer.GetDynamicFields(connectionID);
		}

		public string[] GetConfidentialFields(string connectionID)
		{
			return mApplicationServer.GetConfidentialFields(connectionID);
		}

		public void ResetSecurityConsumers(string connectionID)
		{
			mApplicationServer.ResetSecurityConsumers(connectionID);
		}

		public string GetRiskApiUrl()
		{
			return mApplicationServer.GetRiskApiUrl();
		}

		public string GetRiskApiKey()
		{
			return mApplicationServer.GetRiskApiKey();
		}

        public string GetPerformanceMonitorUrl()
		{
            return mApplicationServer.GetPerformanceMonitorUrl();
		}

		public string GetAcademyUrl()
		{
			return mApplicationServer.GetAcademyUrl();
		}

        public string GetRiskSiteUrl()
        {
            return mApplicationServer.GetRiskSiteUrl();
        }

        public bool SetAcademyUrl(string academyUrl)
        {
            return mApplicationServer.SetAcademyUrl(academyUrl);
        }

        public bool SetPerformanceMonitorUrl(string performanceMonitorUrl)
        {
            return mApplicationServer.SetPerformanceMonitorUrl(performanceMonitorUrl);
        }

        public bool SetRiskSiteUrl(string riskSiteUrl)
        {
            return mApplicationServer.SetRiskSiteUrl(riskSiteUrl);
        }

        public bool SetRiskApiUrl(string riskApiUrl)
        {
            return mApplicationServer.SetRiskApiUrl(riskApiUrl);
        }

        public bool SetRiskApiKey(string riskApiKey)
        {
            return mApplicationServer.SetRiskApiKey(riskApiKey);
        }

		public string GetEncryptionPassphrase()
		{
		    return mApplicationServer.GetEncryptionPassphrase();
		}

		public bool GetTicketLoginActive()
		{
		    return mApplicationServer.GetTicketLoginActive();
		}

		public string GetTicketLoginPassword()
		{
		    return mApplicationServer.GetTicketLoginPassword();
		}

		#endregion
	}
}
