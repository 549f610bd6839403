/*
 * Checks the security client's permission results in both modes against the data's roles, rules,
 * deputy and department tree. The nested record classes stand in for business objects, which are
 * read by property name, so a type of the same short name or a static property gives the same
 * result. The helpers log a user in and ask for that session's permissions, and
 * InstancePermissions passes the logged-in user's ID and a fixed 10. Users holding the same role
 * get different static commands because the result is filtered by the session's licence type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OblaVo.Bacchus.Security.Common;
using Xunit;

namespace OblaVo.Bacchus.ServiceClient.Tests
{
    public class SecurityClientTests
    {
        /// <summary>
        /// The properties that the test data's dynamic roles and rules read.
        /// </summary>
        public class IncidentRecord
        {
            public int OwnerPersonID { get; set; }
            public int StatusID { get; set; }
        }

        public class Plant
        {
            /// <summary>
            /// Of the same short name as the record above.
            /// </summary>
            public class IncidentRecord
            {
                public int OwnerPersonID { get; set; }
                public int StatusID { get; set; }
            }
        }

        /// <summary>
        /// Every such record is Ann's.
        /// </summary>
        public class AnnsRecord
        {
            /// <summary>
            /// Static, so the lookup has to read static properties as well as instance ones.
            /// </summary>
            public static int OwnerPersonID { get { return 1; } }
        }

        public class DocumentRecord
        {
            /// <summary>
            /// A comma-separated list of department IDs, matched one by one against the user's
            /// department tree.
            /// </summary>
            public string DocumentRelatedDepartmentID { get; set; }

            /// <summary>
            /// The object itself allows only COMMAND_1002; CanView consults it when the permission
            /// is not static.
            /// </summary>
            public bool HasSecurableCommand(SecurableCommandID cmd)
            {
                return cmd == SecurableCommandID.COMMAND_1002;
            }
        }

        private static SecurableCommandID[] NonInstancePermissions(string userName)
        {
            // Logs in afresh on each call, so every lookup has a new session.
            return SecurityClient.GetInstance().GetNonInstanceSpecificPermissions(TestServer.Login(userName).SessionID);
        }

        private static SecurableCommandID[] InstancePermissions(string userName, object record, SecurableObjectType type)
        {
            var login = TestServer.Login(userName);
            return SecurityClient.GetInstance().GetInstanceSpecificPermissions(login.SessionID, record, type, login.UserID, 10);
        }

        [Theory, InlineData(false), InlineData(true)]
        public void FiltersCommandsByEachLicenceTypeAndStripsIncidentOccurrences(bool overTcp)
        {
            TestServer.Connect(overTcp);

            // The static role grants COMMAND_121 COMMAND_136 INC_COMMAND_ID_09001 INC_COMMAND_ID_09014 CanOpenIncident.
            Assert.Equal(new[] { SecurableCommandID.COMMAND_121, SecurableCommandID.INC_COMMAND_ID_09014 }, NonInstancePermissions("ann"));
            // User 3 holds the same role under MAX_SECONDARY_USERS, which also keeps COMMAND_136;
            // under MAX_USERS, user 1 loses it along with INC_COMMAND_ID_09001 and
            // CanOpenIncident.
            Assert.Equal(new[] { SecurableCommandID.COMMAND_121, SecurableCommandID.COMMAND_136, SecurableCommandID.INC_COMMAND_ID_09014 }, NonInstancePermissions("sue"));
            // What a caller does with its copy of the session leaves the session as it is.
            string admSessionID = TestServer.Login("adm").SessionID;
            ApplicationServerClientProxy.DefaultInstance().GetSessionInfo(admSessionID).SessionType = CountableKeyType.NONE;
            // User 4 holds the same role under MAX_ADMIN_USER and gets only SEC_ADD_ADMIN_USER,
            // even after the copy above set its type to NONE.
            Assert.Equal(new[] { SecurableCommandID.SEC_ADD_ADMIN_USER }, SecurityClient.GetInstance().GetNonInstanceSpecificPermissions(admSessionID));

            SecurableCommandID[] granted = { SecurableCommandID.INC_COMMAND_ID_09001, SecurableCommandID.COMMAND_121, SecurableCommandID.INC_COMMAND_ID_09001, SecurableCommandID.CanOpenIncident };
            // Under NONE both copies of INC_COMMAND_ID_09001 are stripped, and the rest keep their
            // input order.
            Assert.Equal(new[] { SecurableCommandID.COMMAND_121, SecurableCommandID.CanOpenIncident }, LicenceRestrictions.FilterSecurableCommands(granted, CountableKeyType.NONE));
            // A licence type outside the known values leaves nothing.
            Assert.Empty(LicenceRestrictions.FilterSecurableCommands(granted, (CountableKeyType)99));
        }

        [Theory, InlineData(false), InlineData(true)]
        public void GetsNonInstancePermissionsOfAUser(bool overTcp)
        {
            TestServer.Connect(overTcp);
            string sessionID = TestServer.Login("ann").SessionID;

            // Passing user ID 2 gives that user's static commands, COMMAND_140 from role 2, not
            // those of the session's user.
            Assert.Equal(new[] { SecurableCommandID.COMMAND_140 }, SecurityClient.GetInstance().GetNonInstanceSpecificPermissions(sessionID, 2));
        }

        [Theory, InlineData(false), InlineData(true)]
        public void GetsInstancePermissionsFromRolesRulesImpliedCommandsAndDeputies(bool overTcp)
        {
            TestServer.Connect(overTcp);

            // Ann owns the incident (dynamic role 10: COMMAND_103 and CanSaveIncident, which implies
            // CanOpenIncident), its status is 3 (rule: COMMAND_100), and she deputises for Bob, who
            // holds COMMAND_140 and, by his own rule, COMMAND_100, which she gets once. Can commands
            // are in no licence list and no session is unlimited, so the filter drops them from the
            // result; the implied CanOpenIncident is added before it, which throws if the permission
            // list is changed while it is enumerated.
            SecurableCommandID[] owned = InstancePermissions("ann", new IncidentRecord { OwnerPersonID = 1, StatusID = 3 }, SecurableObjectType.Incident);
            // Sorted before comparing, since the order of the result is not part of what is
            // checked.
            Assert.Equal(new[] { SecurableCommandID.COMMAND_100, SecurableCommandID.COMMAND_103, SecurableCommandID.COMMAND_140 }, owned.OrderBy(c => c).ToArray());
            Assert.Contains(SecurableCommandID.CanOpenIncident, ImpliedPermissions.GetImpliedPermissions(SecurableCommandID.CanSaveIncident));
            // Read the same from a type of the same short name, and from a static property.
            Assert.Equal(owned.OrderBy(c => c), InstancePermissions("ann", new Plant.IncidentRecord { OwnerPersonID = 1, StatusID = 3 }, SecurableObjectType.Incident).OrderBy(c => c));
            Assert.Contains(SecurableCommandID.COMMAND_103, InstancePermissions("ann", new AnnsRecord(), SecurableObjectType.Incident));

            // Owner 2 and status 1 match neither role 10 nor either status rule, so only the
            // deputy's COMMAND_140 is left.
            SecurableCommandID[] other = InstancePermissions("ann", new IncidentRecord { OwnerPersonID = 2, StatusID = 1 }, SecurableObjectType.Incident);
            Assert.Equal(new[] { SecurableCommandID.COMMAND_140 }, other);
        }

        [Theory, InlineData(false), InlineData(true)]
        public void MatchesAnObjectsDepartmentsUnderTheUsersDepartment(bool overTcp)
        {
            TestServer.Connect(overTcp);

            // Dynamic role 11 grants COMMAND_1002 on documents related to a department under the
            // user's: 3 (\1\2\3) is under Ann's 2 (\1\2), 23 (\1\23) is not, and Ned has none.
            Assert.Contains(SecurableCommandID.COMMAND_1002, InstancePermissions("ann", new DocumentRecord { DocumentRelatedDepartmentID = "23,3" }, SecurableObjectType.Document));
            Assert.DoesNotContain(SecurableCommandID.COMMAND_1002, InstancePermissions("ann", new DocumentRecord { DocumentRelatedDepartmentID = "23" }, SecurableObjectType.Document));
            Assert.DoesNotContain(SecurableCommandID.COMMAND_1002, InstancePermissions("ned", new DocumentRecord { DocumentRelatedDepartmentID = "3" }, SecurableObjectType.Document));

            // Department 5 is under Ann's 2 in database Other alone.
            Assert.DoesNotContain(SecurableCommandID.COMMAND_1002, InstancePermissions("ann", new DocumentRecord { DocumentRelatedDepartmentID = "5" }, SecurableObjectType.Document));
            // A login to database Other, where department 5 sits under 2, so the same record now
            // matches.
            var other = TestServer.Login("ann", "Other");
            Assert.Contains(SecurableCommandID.COMMAND_1002, SecurityClient.GetInstance().GetInstanceSpecificPermissions(other.SessionID, new DocumentRecord { DocumentRelatedDepartmentID = "5" }, SecurableObjectType.Document, other.UserID, 10));
        }

        [Theory, InlineData(false), InlineData(true)]
        public void CanViewFromStaticPermissionsOrTheObject(bool overTcp)
        {
            TestServer.Connect(overTcp);
            string sessionID = TestServer.Login("ann").SessionID;
            SecurityClient client = SecurityClient.GetInstance();

            // COMMAND_121 survives the licence filter for user 1, so any object passes.
            Assert.True(client.CanView(sessionID, new object(), SecurableCommandID.COMMAND_121));
            Assert.True(client.CanView(sessionID, new DocumentRecord(), SecurableCommandID.COMMAND_1002));
            // COMMAND_103 is neither static for this user nor allowed by the object.
            Assert.False(client.CanView(sessionID, new DocumentRecord(), SecurableCommandID.COMMAND_103));
        }

        [Theory, InlineData(false), InlineData(true)]
        public void GetsViewConditionsOfAStaticPermission(bool overTcp)
        {
            TestServer.Connect(overTcp);
            string sessionID = TestServer.Login("ann").SessionID;

            // Role 1 has one rule for COMMAND_1001 with three match conditions, giving one inner
            // list of three conditions in data order.
            List<List<SecurityClient.ViewCondition>> conditions = SecurityClient.GetInstance().GetViewConditions(sessionID, SecurableCommandID.COMMAND_1001);

            List<SecurityClient.ViewCondition> rule = Assert.Single(conditions);
            Assert.Equal(3, rule.Count);
            // DocumentTypeID 7 becomes a type condition in ID1, the department match becomes a
            // user-department rule, and StatusID 4 is a type condition read here through ID2.
            Assert.True(rule[0].MatchTypeRule);
            Assert.Equal(7, rule[0].MatchTypeConditionID1);
            Assert.True(rule[1].MatchUserDeptRule);
            Assert.Equal(4, rule[2].MatchTypeConditionID2);
        }

        [Theory, InlineData(false), InlineData(true)]
        public void AnswersTheSmallLookUps(bool overTcp)
        {
            TestServer.Connect(overTcp);
            string sessionID = TestServer.Login("ann").SessionID;
            SecurityClient client = SecurityClient.GetInstance();

            // Both come from the data for the Windows account of user 1; the account name drops
            // the domain part.
            Assert.Equal("Ann Smith", client.GetLDAPCommonName(@"DOM\ann"));
            Assert.Equal("ann", client.GetLDAPAccountName(@"DOM\ann"));
            Assert.False(string.IsNullOrEmpty(client.LatestStaticPermissionsVersion(sessionID)));
            // Role 10 is the only role granting COMMAND_103.
            Assert.Equal(new[] { 10 }, client.GetDynamicRolesWithPermission(sessionID, SecurableCommandID.COMMAND_103));
            // User 2 is the only deputor of user 1 for COMMAND_140.
            Assert.Equal(new[] { 2 }, client.GetActiveDeputorIDs(sessionID, SecurableCommandID.COMMAND_140, 1));
            // The tree is walked down from 1: first 1, then its children 2 and 23, then 3 under 2;
            // 5 belongs to database Other and is left out.
            Assert.Equal(new[] { 1, 2, 23, 3 }, client.GetDepartmentsToEvaluate(sessionID, 1));
            // An ID that is not in the tree comes back alone.
            Assert.Equal(new[] { 99 }, client.GetDepartmentsToEvaluate(sessionID, 99));
            // The children are appended after the parents, and COMMAND_100 is not repeated.
            Assert.Equal(new[] { SecurableCommandID.COMMAND_100, SecurableCommandID.COMMAND_103 },
                client.AddChildPermissions(new[] { SecurableCommandID.COMMAND_100 }, new[] { SecurableCommandID.COMMAND_103, SecurableCommandID.COMMAND_100 }));
            // Can commands name their object type; a plain numbered command gives Unknown.
            Assert.Equal(SecurableObjectType.Incident, SecurityClient.GetSecurableObjectType(SecurableCommandID.CanCreateIncident));
            Assert.Equal(SecurableObjectType.Unknown, SecurityClient.GetSecurableObjectType(SecurableCommandID.COMMAND_100));
        }
    }
}
