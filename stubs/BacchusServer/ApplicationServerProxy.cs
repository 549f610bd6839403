// Stand-in for the application server (OblaVo.Bacchus.Server.ApplicationServerProxy in
// BacchusServer.dll), written from the calls that OblaVo.Bacchus.ServiceClient makes. Its data
// comes from the file that the app setting BacchusServerDataFile names. As the licence server it
// always refuses: no feature is enabled and there are no licence details, allocations or login
// availability.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Security;
using OblaVo.Bacchus.BusinessObjects.Security;
using OblaVo.Bacchus.Security.Common;
using Licencing = OblaVo.Bacchus.BusinessObjects.Security.Licencing;

namespace OblaVo.Bacchus.Server
{
    /// <summary>
    /// The parts of the server live as long as the server, whether or not a client calls them.
    /// </summary>
    public abstract class ServerObject : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public class ApplicationServerProxy : ServerObject, IApplicationServer
    {
        private readonly ServerState mState = new ServerState();
        private readonly SecurityServer mSecurityServer;
        private readonly CustomizationServer mCustomizationServer;
        private readonly MetadataServer mMetadataServer;
        private readonly GeneralCacheServer mGeneralCacheServer;

        public ApplicationServerProxy()
        {
            mSecurityServer = new SecurityServer(mState);
            mCustomizationServer = new CustomizationServer(mState);
            mMetadataServer = new MetadataServer(mState);
            mGeneralCacheServer = new GeneralCacheServer(mState);
        }

        /// <summary>
        /// Publishes a new server over TCP remoting on 127.0.0.1 at the given port, as
        /// tcp://127.0.0.1:port/ApplicationServerProxy.
        /// </summary>
        public static ApplicationServerProxy Publish(int port)
        {
            IDictionary properties = new Hashtable();
            properties["name"] = "BacchusServer" + port;
            properties["port"] = port;
            properties["bindTo"] = "127.0.0.1";
            properties["machineName"] = "127.0.0.1";
            BinaryServerFormatterSinkProvider formatter = new BinaryServerFormatterSinkProvider();
            formatter.TypeFilterLevel = TypeFilterLevel.Full;
            ChannelServices.RegisterChannel(new TcpServerChannel(properties, formatter), false);

            ApplicationServerProxy server = new ApplicationServerProxy();
            RemotingServices.Marshal(server, "ApplicationServerProxy");
            return server;
        }

        #region Sessions

        public AuthenticationInfo Login(string windowsIdentityName, string userName, string passwordHash, string dbName, ServiceCallerArgs args)
        {
            ServerData data = mState.Data;
            ConnectionData connection = data.Connections.FirstOrDefault(c => string.Equals(c.Name, dbName, StringComparison.OrdinalIgnoreCase));

            // A user name needs its password; without one the Windows identity names the user,
            // and a password given with it must match.
            UserData user = userName != null
                ? data.Users.FirstOrDefault(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase))
                : data.GetUserByAccount(windowsIdentityName);
            if (connection == null || user == null || ((userName != null || passwordHash != null) && passwordHash != user.PasswordHash))
                throw new SecurityException("The login failed.");
            if (user.LicenceType == CountableKeyType.NONE)
                throw new SecurityException("No licence allows an unlimited session.");

            Session session = new Session
            {
                SessionID = Guid.NewGuid().ToString("N"),
                UserID = user.ID,
                Info = new SessionInfo { SessionType = user.LicenceType, ConnectionID = connection.ID }
            };
            lock (mState.Sessions)
                mState.Sessions.Add(session.SessionID, session);

            return new AuthenticationInfo { SessionID = session.SessionID, UserID = user.ID };
        }

        public void DropSession(string sessionID, DropSessionReason reason, ServiceCallerArgs args)
        {
            lock (mState.Sessions)
                mState.Sessions.Remove(sessionID);
        }

        /// <summary>
        /// A copy of the session's information; null when the session is not open.
        /// </summary>
        public SessionInfo GetSessionInfo(string sessionID)
        {
            lock (mState.Sessions)
            {
                Session session;
                return mState.Sessions.TryGetValue(sessionID, out session)
                    ? new SessionInfo { SessionType = session.Info.SessionType, ConnectionID = session.Info.ConnectionID } : null;
            }
        }

        /// <summary>
        /// Records the kind of client that holds the session.
        /// </summary>
        public void KeepSessionAlive(string sessionID, ClientType clientType)
        {
            mState.GetSession(sessionID).ClientType = clientType;
        }

        public bool HasActiveSession(string userName, string connectionID, ClientType clientType)
        {
            return HasActiveSession(userName, false, connectionID, clientType);
        }

        /// <summary>
        /// With isADAlias the name is the user's Windows account.
        /// </summary>
        public bool HasActiveSession(string userName, bool isADAlias, string connectionID, ClientType clientType)
        {
            UserData user = isADAlias
                ? mState.Data.GetUserByAccount(userName)
                : mState.Data.Users.FirstOrDefault(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase));
            return user != null && HasActiveSession(user.ID, connectionID, clientType);
        }

        public bool HasActiveSession(int userID, string connectionID, ClientType clientType)
        {
            return mState.GetSessions().Any(s => s.UserID == userID && s.Info.ConnectionID == connectionID && s.ClientType == clientType);
        }

        public string[] LoggedInSessions
        {
            get { return mState.GetSessions().Select(s => s.SessionID).ToArray(); }
        }

        /// <summary>
        /// Drops the sessions open on the connection, so that their users log in again.
        /// </summary>
        public void ResetSecurityConsumers(string connectionID)
        {
            lock (mState.Sessions)
                foreach (Session session in mState.Sessions.Values.Where(s => s.Info.ConnectionID == connectionID).ToList())
                    mState.Sessions.Remove(session.SessionID);
        }

        public SignatureAuthenticationInfo AuthenticateSignature(string connectionID, string username, string password, ServiceCallerArgs args)
        {
            mState.Data.GetConnection(connectionID);
            UserData user = mState.Data.Users.FirstOrDefault(u => string.Equals(u.UserName, username, StringComparison.OrdinalIgnoreCase));
            return user != null && user.PasswordHash == password ? new SignatureAuthenticationInfo() : null;
        }

        /// <summary>
        /// What IActiveDirectoryUserInfo gives of the user with that Windows account, or null.
        /// </summary>
        public IActiveDirectoryUserInfo GetActiveDirectoryUserInfo(string accountName)
        {
            return mState.Data.GetUserByAccount(accountName) == null ? null : new ActiveDirectoryUserInfo();
        }

        #endregion

        #region Servers

        public ISecurityServer GetSecurityServer()
        {
            return mSecurityServer;
        }

        public ICustomizationServer GetCustomizationServer()
        {
            return mCustomizationServer;
        }

        public IMetadataServer GetMetadataServer()
        {
            return mMetadataServer;
        }

        public IGeneralCacheServer GetGeneralCacheServer()
        {
            return mGeneralCacheServer;
        }

        #endregion

        #region Licence: always refuses

        public ArrayList GetLoginAvailabiltyInfo(out DateTime expiryDate)
        {
            expiryDate = DateTime.MinValue;
            return new ArrayList();
        }

        public void GetFDALicenceFeatures(out bool isSignatureFeatureInstalled, out bool isUserLockOutFeatureInstalled, out bool isSessionTimeOutFeatureInstalled)
        {
            isSignatureFeatureInstalled = false;
            isUserLockOutFeatureInstalled = false;
            isSessionTimeOutFeatureInstalled = false;
        }

        public Licencing.LicenceDetails GetCurrentLicenceDetails()
        {
            return null;
        }

        public List<Licencing.DbLicenceAllocation> GetDatabaseLicenceAllocations()
        {
            return new List<Licencing.DbLicenceAllocation>();
        }

        public bool IsFeatureEnabled(BooleanKeyType featureType)
        {
            return false;
        }

        #endregion

        #region Connections and settings

        public string Version
        {
            get { return typeof(ApplicationServerProxy).Assembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// The connection with that ID.
        /// </summary>
        public ServicedConnectionInfo GetConnection(string displayInfo)
        {
            return new ServicedConnectionInfo { ConnectionString = mState.Data.GetConnection(displayInfo).ConnectionString };
        }

        public void UpdateSettings(string connectionID, IServerSettings updatedSettings)
        {
            mState.Data.GetConnection(connectionID).Settings = updatedSettings;
        }

        /// <summary>
        /// The connection's signature points by name.
        /// </summary>
        public ListDictionary GetSignaturePoints(string connectionID)
        {
            ListDictionary points = new ListDictionary();
            foreach (SignaturePointInfo point in mState.Data.GetConnection(connectionID).SignaturePoints)
                points[point.Name] = point;
            return points;
        }

        /// <summary>
        /// Replaces the signature point of the same name, or adds it.
        /// </summary>
        public void UpdateSignaturePoint(string connectionID, SignaturePointInfo info)
        {
            List<SignaturePointInfo> points = mState.Data.GetConnection(connectionID).SignaturePoints;
            points.RemoveAll(p => p.Name == info.Name);
            points.Add(info);
        }

        public void GetAuditLogSettings(string connectionID, out bool isInstalled, out string connectionString, out string dbType)
        {
            ConnectionData connection = mState.Data.GetConnection(connectionID);
            connectionString = connection.AuditLogConnectionString;
            dbType = connection.AuditLogDbType;
            isInstalled = !string.IsNullOrEmpty(connectionString);
        }

        public void UpdateIncidentReactionTime(string connectionID, int reactionTime, int reactionTimeUnit)
        {
            ConnectionData connection = mState.Data.GetConnection(connectionID);
            connection.ReactionTime = reactionTime;
            connection.ReactionTimeUnit = reactionTimeUnit;
        }

        public void GetIncidentReactionTime(string connectionID, out int reactionTime, out int reactionTimeUnit)
        {
            ConnectionData connection = mState.Data.GetConnection(connectionID);
            reactionTime = connection.ReactionTime;
            reactionTimeUnit = connection.ReactionTimeUnit;
        }

        public bool OccurrenceRoutingEnabled(string connectionID)
        {
            return mState.Data.GetConnection(connectionID).OccurrenceRouting;
        }

        public int GetCatchAllUserID(string connectionID)
        {
            return mState.Data.GetConnection(connectionID).CatchAllUserID;
        }

        public OccurrenceDynamicFieldInfo[] GetDynamicFields(string connectionID)
        {
            return mState.Data.GetConnection(connectionID).DynamicFields.ToArray();
        }

        public string[] GetConfidentialFields(string connectionID)
        {
            return mState.Data.GetConnection(connectionID).ConfidentialFields.ToArray();
        }

        public string GetRiskApiUrl()
        {
            return mState.Data.Settings.RiskApiUrl;
        }

        public string GetRiskApiKey()
        {
            return mState.Data.Settings.RiskApiKey;
        }

        public string GetPerformanceMonitorUrl()
        {
            return mState.Data.Settings.PerformanceMonitorUrl;
        }

        public string GetAcademyUrl()
        {
            return mState.Data.Settings.AcademyUrl;
        }

        public string GetRiskSiteUrl()
        {
            return mState.Data.Settings.RiskSiteUrl;
        }

        // A URL is kept only when it is an absolute URL, a key only when it is not empty.

        public bool SetAcademyUrl(string academyUrl)
        {
            return IsUrl(academyUrl) && Keep(() => mState.Data.Settings.AcademyUrl = academyUrl);
        }

        public bool SetPerformanceMonitorUrl(string performanceMonitorUrl)
        {
            return IsUrl(performanceMonitorUrl) && Keep(() => mState.Data.Settings.PerformanceMonitorUrl = performanceMonitorUrl);
        }

        public bool SetRiskSiteUrl(string riskSiteUrl)
        {
            return IsUrl(riskSiteUrl) && Keep(() => mState.Data.Settings.RiskSiteUrl = riskSiteUrl);
        }

        public bool SetRiskApiUrl(string riskApiUrl)
        {
            return IsUrl(riskApiUrl) && Keep(() => mState.Data.Settings.RiskApiUrl = riskApiUrl);
        }

        public bool SetRiskApiKey(string riskApiKey)
        {
            return !string.IsNullOrEmpty(riskApiKey) && Keep(() => mState.Data.Settings.RiskApiKey = riskApiKey);
        }

        private static bool IsUrl(string url)
        {
            return Uri.IsWellFormedUriString(url, UriKind.Absolute);
        }

        private static bool Keep(Action set)
        {
            set();
            return true;
        }

        public string GetEncryptionPassphrase()
        {
            return mState.Data.Settings.EncryptionPassphrase;
        }

        public bool GetTicketLoginActive()
        {
            return mState.Data.Settings.TicketLoginActive;
        }

        public string GetTicketLoginPassword()
        {
            return mState.Data.Settings.TicketLoginPassword;
        }

        #endregion
    }
}
