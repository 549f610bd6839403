using System;
using OblaVo.Bacchus.Security.Common;

namespace OblaVo.Bacchus.BusinessObjects.Security
{
    /// <summary>
    /// A session as the application server keeps it: the licence class it consumes and the
    /// connection it was opened on.
    /// </summary>
    [Serializable]
    public class SessionInfo
    {
        public CountableKeyType SessionType { get; set; }
        public string ConnectionID { get; set; }
    }

    /// <summary>
    /// What a caller needs after a login: the session it opened and the user it is for.
    /// </summary>
    [Serializable]
    public class AuthenticationInfo
    {
        public string SessionID { get; set; }
        public int UserID { get; set; }
    }

    /// <summary>
    /// A database the application server serves.
    /// </summary>
    [Serializable]
    public class ServicedConnectionInfo
    {
        /// <summary>
        /// The SQL Server connection string of the product database.
        /// </summary>
        public string ConnectionString { get; set; }
    }
}
