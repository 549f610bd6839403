// Stand-in for the application server's database: the data file that the app setting
// BacchusServerDataFile names, read with XmlSerializer, and the sessions kept in memory.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using OblaVo.Bacchus.BusinessObjects.Security;
using OblaVo.Bacchus.Security.Common;

namespace OblaVo.Bacchus.Server
{
    /// <summary>
    /// The root element of the data file.
    /// </summary>
    [XmlRoot("BacchusServer")]
    public class ServerData
    {
        public SiteSettings Settings = new SiteSettings();
        [XmlElement("Connection")] public List<ConnectionData> Connections = new List<ConnectionData>();
        [XmlElement("User")] public List<UserData> Users = new List<UserData>();
        /// <summary>Hierarchies such as the departments (table yDepartment).</summary>
        [XmlElement("Node")] public List<HierarchyNode> Nodes = new List<HierarchyNode>();
        [XmlElement("Role")] public List<RoleData> Roles = new List<RoleData>();
        [XmlElement("Deputy")] public List<DeputyData> Deputies = new List<DeputyData>();
        [XmlElement("Label")] public List<LabelData> Labels = new List<LabelData>();
        [XmlElement("Column")] public List<ColumnData> Columns = new List<ColumnData>();

        /// <summary>
        /// The backslash path of a node, such as \1\2 for node 2 under root 1, in the database of
        /// the connection; empty when the node is unknown there.
        /// </summary>
        public string GetPath(string table, int id, string connectionID = null)
        {
            HierarchyNode node = Nodes.FirstOrDefault(n => n.Table == table && n.ID == id && (n.Connection == null || n.Connection == connectionID));
            if (node == null)
                return "";
            return (node.ParentID == 0 ? "" : GetPath(table, node.ParentID, connectionID)) + "\\" + node.ID;
        }

        public UserData GetUser(int userID)
        {
            return Users.FirstOrDefault(u => u.ID == userID);
        }

        public UserData GetUserByAccount(string windowsAccount)
        {
            return Users.FirstOrDefault(u => string.Equals(u.WindowsAccount, windowsAccount, StringComparison.OrdinalIgnoreCase));
        }

        public ConnectionData GetConnection(string connectionID)
        {
            ConnectionData connection = Connections.FirstOrDefault(c => c.ID == connectionID);
            if (connection == null)
                throw new ArgumentException("No connection " + connectionID + " is served.", "connectionID");
            return connection;
        }
    }

    public class SiteSettings
    {
        [XmlAttribute] public string RiskApiUrl;
        [XmlAttribute] public string RiskApiKey;
        [XmlAttribute] public string PerformanceMonitorUrl;
        [XmlAttribute] public string AcademyUrl;
        [XmlAttribute] public string RiskSiteUrl;
        [XmlAttribute] public string EncryptionPassphrase;
        [XmlAttribute] public bool TicketLoginActive;
        [XmlAttribute] public string TicketLoginPassword;
    }

    /// <summary>
    /// A database the server serves; Name is the database name a login gives.
    /// </summary>
    public class ConnectionData
    {
        [XmlAttribute] public string ID;
        [XmlAttribute] public string Name;
        [XmlAttribute] public string ConnectionString;
        [XmlAttribute] public string AuditLogConnectionString;
        [XmlAttribute] public string AuditLogDbType;
        [XmlAttribute] public bool OccurrenceRouting;
        [XmlAttribute] public int CatchAllUserID;
        [XmlAttribute] public int ReactionTime;
        [XmlAttribute] public int ReactionTimeUnit;
        [XmlElement("ConfidentialField")] public List<string> ConfidentialFields = new List<string>();
        [XmlElement("DynamicField")] public List<OccurrenceDynamicFieldInfo> DynamicFields = new List<OccurrenceDynamicFieldInfo>();
        [XmlElement("SignaturePoint")] public List<SignaturePointInfo> SignaturePoints = new List<SignaturePointInfo>();
        [XmlIgnore] public IServerSettings Settings;
    }

    public class UserData
    {
        [XmlAttribute] public int ID;
        [XmlAttribute] public string UserName;
        [XmlAttribute] public string PasswordHash;
        [XmlAttribute] public string WindowsAccount;
        [XmlAttribute] public string FullName;
        [XmlAttribute] public int DepartmentID;
        /// <summary>The licence class of the user's sessions; NONE is never granted.</summary>
        [XmlAttribute] public CountableKeyType LicenceType;
        [XmlAttribute] public int[] Roles = new int[0];
    }

    public class HierarchyNode
    {
        [XmlAttribute] public string Table = "yDepartment";
        [XmlAttribute] public int ID;
        /// <summary>0 for a root.</summary>
        [XmlAttribute] public int ParentID;
        /// <summary>The ID of the only connection whose database holds the node; not set for all.</summary>
        [XmlAttribute] public string Connection;
    }

    /// <summary>
    /// A role. A static role, held by users, grants Commands without an object and its Rules on
    /// objects of ObjectType. A dynamic role has a Definition; a user holds it on an object of
    /// ObjectType that matches the definition, and it then grants Commands and its Rules there.
    /// </summary>
    public class RoleData
    {
        [XmlAttribute] public int ID;
        [XmlAttribute] public SecurableObjectType ObjectType;
        [XmlAttribute] public SecurableCommandID[] Commands = new SecurableCommandID[0];
        public DynamicStateDefinition Definition;
        [XmlElement("Rule")] public List<DynamicStateDefinition> Rules = new List<DynamicStateDefinition>();
    }

    /// <summary>
    /// UserID may use the Commands of DeputorID until Until.
    /// </summary>
    public class DeputyData
    {
        [XmlAttribute] public int UserID;
        [XmlAttribute] public int DeputorID;
        [XmlAttribute] public SecurableCommandID[] Commands = new SecurableCommandID[0];
        [XmlAttribute] public DateTime Until = DateTime.MaxValue;
    }

    public class LabelData
    {
        [XmlAttribute] public string Culture;
        [XmlAttribute] public string Path;
        [XmlAttribute] public string Text;
    }

    /// <summary>
    /// A column of Table, of DataType; one that references the object References holds the IDs
    /// in Values.
    /// </summary>
    public class ColumnData
    {
        [XmlAttribute] public string Table;
        [XmlAttribute] public string Name;
        [XmlAttribute] public OblaVo.Metadata.DataType DataType;
        [XmlAttribute] public string References;
        [XmlAttribute] public int[] Values = new int[0];
    }

    /// <summary>
    /// A session kept in memory.
    /// </summary>
    public class Session
    {
        public string SessionID;
        public int UserID;
        public SessionInfo Info;
        public ClientType ClientType;
    }

    /// <summary>
    /// What the server and its parts share: the data, in part read again by Reload, the sessions and
    /// the general cache.
    /// </summary>
    public class ServerState
    {
        private ServerData mData;
        private readonly object mLock = new object();

        public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        public readonly Dictionary<string, object> Cache = new Dictionary<string, object>();

        /// <summary>The time the data file was last written when it was read.</summary>
        public DateTime DataVersion { get; private set; }

        public ServerData Data
        {
            get
            {
                lock (mLock)
                {
                    if (mData == null)
                    {
                        string file = ConfigurationManager.AppSettings["BacchusServerDataFile"];
                        if (string.IsNullOrEmpty(file))
                            throw new ConfigurationErrorsException("The app setting BacchusServerDataFile names no data file.");
                        // A relative name is read beside the program.
                        file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
                        using (FileStream stream = File.OpenRead(file))
                            mData = (ServerData)new XmlSerializer(typeof(ServerData)).Deserialize(stream);
                        DataVersion = File.GetLastWriteTimeUtc(file);
                    }
                    return mData;
                }
            }
        }

        /// <summary>
        /// Reads the data file again; take copies what is read again from it into the data kept.
        /// </summary>
        public void Reload(Action<ServerData, ServerData> take)
        {
            lock (mLock)
            {
                ServerData kept = Data;
                // Data reads the file while none is kept.
                mData = null;
                take(kept, Data);
                mData = kept;
            }
        }

        /// <summary>
        /// The session, or an exception when there is none.
        /// </summary>
        public Session GetSession(string sessionID)
        {
            lock (Sessions)
            {
                Session session;
                if (!Sessions.TryGetValue(sessionID, out session))
                    throw new ArgumentException("No session " + sessionID + " is open.", "sessionID");
                return session;
            }
        }

        public UserData GetSessionUser(string sessionID)
        {
            return Data.GetUser(GetSession(sessionID).UserID);
        }

        public List<Session> GetSessions()
        {
            lock (Sessions)
                return Sessions.Values.ToList();
        }
    }
}
