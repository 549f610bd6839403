using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using OblaVo.Bacchus.BusinessObjects.Security;
using OblaVo.Bacchus.Server;
using OblaVo.Bacchus.ServiceClient;
using Xunit;

// The client classes are process-wide singletons over one connection mode at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OblaVo.Bacchus.ServiceClient.Tests
{
    /// <summary>
    /// Writes the server's data file, publishes the server stand-in over TCP on this machine at a
    /// free port from a second application domain, and points the client at it, or at BacchusServer.dll in-process, through the
    /// app settings of this assembly's config.
    /// </summary>
    internal static class TestServer
    {
        public const string ConnectionID = "main";

        private static int sPort;
        private static bool? sOverTcp;

        public static void Connect(bool overTcp)
        {
            if (sPort == 0)
            {
                string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BacchusServer.xml");
                File.WriteAllText(dataFile, Data);
                TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                sPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                SetAppSettings("BacchusServerDataFile", dataFile, "ServiceEndpoint", IPAddress.Loopback + ":" + sPort);
                // In a domain of its own, so that remoting does not short-cut the calls to it.
                AppDomain server = AppDomain.CreateDomain("BacchusServer", null, AppDomain.CurrentDomain.SetupInformation);
                server.SetData("port", sPort);
                server.DoCallBack(PublishServer);
            }
            if (sOverTcp != overTcp)
            {
                SetAppSettings("UseService", overTcp.ToString());
                ApplicationServerClientProxy.DisposeDefaultInstance();
                sOverTcp = overTcp;
            }
        }

        private static void PublishServer()
        {
            ApplicationServerProxy.Publish((int)AppDomain.CurrentDomain.GetData("port"));
        }

        /// <summary>
        /// Logs the user in to the database, Main unless another is named, with the password the
        /// data gives every user: its name and "-pw".
        /// </summary>
        public static AuthenticationInfo Login(string userName, string dbName = "Main")
        {
            return ApplicationServerClientProxy.DefaultInstance().Login(null, userName, userName + "-pw", dbName, new ServiceCallerArgs());
        }

        private static void SetAppSettings(params string[] keysAndValues)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                config.AppSettings.Settings.Remove(keysAndValues[i]);
                config.AppSettings.Settings.Add(keysAndValues[i], keysAndValues[i + 1]);
            }
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");

            // Mono's RefreshSection does nothing; dropping its cached configuration has the file
            // read again.
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);
            system?.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(system, null);
        }

        // Departments: 1 > 2 > 3, and 1 > 23. Ann (1) is a business user in department 2 and
        // deputy of Bob (2) for COMMAND_140 and COMMAND_100; Sue and Adm hold Ann's static role
        // under the other licence classes; Ned has no department.
        // Database Other also has department 5 under 2.
        private const string Data = @"<BacchusServer>
  <Settings RiskApiUrl='https://risk.test/api' RiskApiKey='key-1' PerformanceMonitorUrl='https://monitor.test' AcademyUrl='https://academy.test' RiskSiteUrl='https://risk.test' EncryptionPassphrase='phrase' TicketLoginActive='true' TicketLoginPassword='ticket' />
  <Connection ID='main' Name='Main' ConnectionString='Data Source=db;Initial Catalog=Main' AuditLogConnectionString='Data Source=db;Initial Catalog=Audit' AuditLogDbType='SqlServer' OccurrenceRouting='true' CatchAllUserID='4' ReactionTime='2' ReactionTimeUnit='1'>
    <ConfidentialField>Incident.Cost</ConfidentialField>
    <DynamicField />
    <SignaturePoint><Name>Approve</Name></SignaturePoint>
  </Connection>
  <Connection ID='other' Name='Other' ConnectionString='Data Source=db;Initial Catalog=Other' />
  <User ID='1' UserName='ann' PasswordHash='ann-pw' WindowsAccount='DOM\ann' FullName='Ann Smith' DepartmentID='2' LicenceType='MAX_USERS' Roles='1' />
  <User ID='2' UserName='bob' PasswordHash='bob-pw' WindowsAccount='DOM\bob' DepartmentID='3' LicenceType='MAX_USERS' Roles='2' />
  <User ID='3' UserName='sue' PasswordHash='sue-pw' DepartmentID='2' LicenceType='MAX_SECONDARY_USERS' Roles='1' />
  <User ID='4' UserName='adm' PasswordHash='adm-pw' DepartmentID='1' LicenceType='MAX_ADMIN_USER' Roles='1' />
  <User ID='6' UserName='ned' PasswordHash='ned-pw' LicenceType='MAX_USERS' Roles='1' />
  <Node ID='1' /><Node ID='2' ParentID='1' /><Node ID='23' ParentID='1' /><Node ID='3' ParentID='2' /><Node ID='5' ParentID='2' Connection='other' />
  <Role ID='1' ObjectType='Incident' Commands='COMMAND_121 COMMAND_136 INC_COMMAND_ID_09001 INC_COMMAND_ID_09014 CanOpenIncident'>
    <Rule>
      <OrOperator>true</OrOperator><AppliedToSecurableCommand>COMMAND_100</AppliedToSecurableCommand>
      <MatchConditions><MatchCondition><PropertyName>StatusID</PropertyName><MatchValue>3</MatchValue><ValueType>int</ValueType></MatchCondition></MatchConditions>
    </Rule>
    <Rule>
      <AppliedToSecurableCommand>COMMAND_1001</AppliedToSecurableCommand>
      <MatchConditions>
        <MatchCondition><PropertyName>DocumentTypeID</PropertyName><MatchValue>7</MatchValue><ValueType>int</ValueType></MatchCondition>
        <MatchCondition><PropertyName>DocumentRelatedDepartmentID</PropertyName><MatchDepartmentID>true</MatchDepartmentID></MatchCondition>
        <MatchCondition><PropertyName>StatusID</PropertyName><MatchValue>4</MatchValue><ValueType>int</ValueType></MatchCondition>
      </MatchConditions>
    </Rule>
  </Role>
  <Role ID='2' ObjectType='Incident' Commands='COMMAND_140'>
    <Rule>
      <OrOperator>true</OrOperator><AppliedToSecurableCommand>COMMAND_100</AppliedToSecurableCommand>
      <MatchConditions><MatchCondition><PropertyName>StatusID</PropertyName><MatchValue>3</MatchValue><ValueType>int</ValueType></MatchCondition></MatchConditions>
    </Rule>
  </Role>
  <Role ID='10' ObjectType='Incident' Commands='COMMAND_103 CanSaveIncident'>
    <Definition><OrOperator>true</OrOperator><MatchConditions><MatchCondition><PropertyName>OwnerPersonID</PropertyName><MatchUserID>true</MatchUserID></MatchCondition></MatchConditions></Definition>
  </Role>
  <Role ID='11' ObjectType='Document' Commands='COMMAND_1002'>
    <Definition><OrOperator>true</OrOperator><MatchConditions><MatchCondition><PropertyName>DocumentRelatedDepartmentID</PropertyName><MatchDepartmentID>true</MatchDepartmentID></MatchCondition></MatchConditions></Definition>
  </Role>
  <Deputy UserID='1' DeputorID='2' Commands='COMMAND_140 COMMAND_100' />
  <Label Culture='en-GB' Path='Incident' Text='Case' />
  <Label Culture='en-GB' Path='Incident.OwnerPersonID' Text='Owner' />
  <Column Table='Incident' Name='StatusID' DataType='Integer' />
  <Column Table='Incident' Name='OwnerPersonID' DataType='FlatLookup' References='Person' Values='1 2 2' />
  <Column Table='Document' Name='AuthorPersonID' References='Person' Values='2' />
</BacchusServer>";
    }
}
