/*
 * Exercises ApplicationServerClientProxy twice per test, once with the server in-process and once
 * over TCP, using the same assertions for both. Each test first calls TestServer.Connect, which
 * sets the mode and resets the default instance, and then reads DefaultInstance. Expected values
 * come from the XML data TestServer writes, such as user 1 in connection main, the settings URLs
 * and key, the signature point Approve and the reaction time 2 with unit 1.
 */
using System.Collections;
using System.Runtime.Remoting;
using OblaVo.Bacchus.BusinessObjects.Security;
using OblaVo.Bacchus.Security.Common;
using OblaVo.Bacchus.Server;
using Xunit;

namespace OblaVo.Bacchus.ServiceClient.Tests
{
    public class ApplicationServerClientProxyTests
    {
        [Theory, InlineData(false), InlineData(true)]
        public void ConnectsInProcessFromBacchusServerDllOrOverTcp(bool overTcp)
        {
            TestServer.Connect(overTcp);
            ApplicationServerClientProxy proxy = ApplicationServerClientProxy.DefaultInstance();

            // In both modes the version reported is that of the assembly defining
            // ApplicationServerProxy.
            Assert.Equal(typeof(ApplicationServerProxy).Assembly.GetName().Version.ToString(), proxy.Version);
            // Only over TCP is the security server a remoting transparent proxy; in-process it is
            // a direct reference.
            Assert.Equal(overTcp, RemotingServices.IsTransparentProxy(proxy.GetSecurityServer()));
        }

        [Theory, InlineData(false), InlineData(true)]
        public void LogsInAndKeepsSessions(bool overTcp)
        {
            TestServer.Connect(overTcp);
            ApplicationServerClientProxy proxy = ApplicationServerClientProxy.DefaultInstance();

            AuthenticationInfo login = TestServer.Login("ann");
            SessionInfo session = proxy.GetSessionInfo(login.SessionID);
            Assert.Equal(1, login.UserID);
            // MAX_USERS is the licence type of user 1 in the data, and the session takes it as its
            // type.
            Assert.Equal(CountableKeyType.MAX_USERS, session.SessionType);
            Assert.Equal(TestServer.ConnectionID, session.ConnectionID);
            Assert.Contains(login.SessionID, proxy.LoggedInSessions);

            // The same (ClientType)1 is used for keep-alive and for the three HasActiveSession
            // overloads, which find the user by name, by Windows account and by ID.
            proxy.KeepSessionAlive(login.SessionID, (ClientType)1);
            Assert.True(proxy.HasActiveSession("ann", TestServer.ConnectionID, (ClientType)1));
            Assert.True(proxy.HasActiveSession(@"DOM\ann", true, TestServer.ConnectionID, (ClientType)1));
            Assert.True(proxy.HasActiveSession(1, TestServer.ConnectionID, (ClientType)1));

            // Both logins resolve the Windows account of user 1 to ID 1; LoginLDAD also checks the
            // password.
            Assert.Equal(1, proxy.LoginAD(@"DOM\ann", "Main", new ServiceCallerArgs()).UserID);
            Assert.Equal(1, proxy.LoginLDAD(@"DOM\ann", "ann-pw", "Main", new ServiceCallerArgs()).UserID);
            Assert.NotNull(proxy.AuthenticateSignature(TestServer.ConnectionID, "ann", "ann-pw", new ServiceCallerArgs()));
            // A copy in the client's own type, which a client without BacchusServer.dll can read.
            Assert.Equal(typeof(IActiveDirectoryUserInfo).Assembly, proxy.GetActiveDirectoryUserInfo(@"DOM\ann").GetType().Assembly);

            // After the drop, GetSessionInfo returns null for the session rather than throwing.
            proxy.DropSession(login.SessionID, default(DropSessionReason), new ServiceCallerArgs());
            Assert.Null(proxy.GetSessionInfo(login.SessionID));
        }

        [Theory, InlineData(false), InlineData(true)]
        public void ReadsSettingsAndSiteUrls(bool overTcp)
        {
            TestServer.Connect(overTcp);
            ApplicationServerClientProxy proxy = ApplicationServerClientProxy.DefaultInstance();

            Assert.Equal("Data Source=db;Initial Catalog=Main", proxy.GetConnection(TestServer.ConnectionID).ConnectionString);
            bool installed;
            string connectionString, dbType;
            // Installed is true, and dbType is SqlServer, as set by the audit log attributes of
            // connection main in the data.
            proxy.GetAuditLogSettings(TestServer.ConnectionID, out installed, out connectionString, out dbType);
            Assert.True(installed);
            Assert.Equal("SqlServer", dbType);

            // Each of these three writes is read back below after the client caches are cleared.
            proxy.UpdateSignaturePoint(TestServer.ConnectionID, new SignaturePointInfo { Name = "Release" });
            proxy.UpdateIncidentReactionTime(TestServer.ConnectionID, 5, 2);
            Assert.True(proxy.SetAcademyUrl("https://academy.test/new"));
            // What was set stays when the caches are cleared.
            CustomizationClient.GetInstance().ClearCache("Data Source=db;Initial Catalog=Main", "en-GB");
            SecurityClient.GetInstance().ClearSecurityCache();

            // Approve comes from the data and Release from the update above, in that order.
            Assert.Equal(new[] { "Approve", "Release" }, new ArrayList(proxy.GetSignaturePoints(TestServer.ConnectionID).Keys).ToArray());
            int time, unit;
            proxy.GetIncidentReactionTime(TestServer.ConnectionID, out time, out unit);
            // 5 and 2 replace the data's ReactionTime 2 and ReactionTimeUnit 1.
            Assert.Equal(new[] { 5, 2 }, new[] { time, unit });

            Assert.True(proxy.OccurrenceRoutingEnabled(TestServer.ConnectionID));
            // The connection's CatchAllUserID in the data.
            Assert.Equal(4, proxy.GetOccurrenceCatchAllUserID(TestServer.ConnectionID));
            // The single empty DynamicField element in the data counts as one field.
            Assert.Single(proxy.GetDynamicFields(TestServer.ConnectionID));
            Assert.Equal(new[] { "Incident.Cost" }, proxy.GetConfidentialFields(TestServer.ConnectionID));

            Assert.Equal("https://academy.test/new", proxy.GetAcademyUrl());
            Assert.Equal("https://risk.test", proxy.GetRiskSiteUrl());
            Assert.Equal("key-1", proxy.GetRiskApiKey());
            Assert.Equal("phrase", proxy.GetEncryptionPassphrase());
            Assert.True(proxy.GetTicketLoginActive());
        }
    }
}
