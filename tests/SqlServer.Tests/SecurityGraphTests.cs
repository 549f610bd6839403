/*
 * Checks which commands Ann is granted on one document revision and on one incident log item,
 * where every grant comes from a dynamic role matched against related rows. The class fixture
 * builds the tables and rows once, then writes a server configuration whose connection string
 * points at that database. Each test then logs Ann in, asks for the permissions of one instance
 * and compares them, sorted, with the expected commands. The expected sets show which related
 * objects count toward an instance and which don't.
 */
using System;
using System.IO;
using System.Linq;
using OblaVo.Bacchus.BusinessObjects.Security;
using OblaVo.Bacchus.Security.Common;
using OblaVo.Bacchus.ServiceClient;
using Xunit;

namespace SqlServer.Tests
{
    /// <summary>
    /// The security graph of a document revision and of an incident, read from the SQL Server
    /// stand-in, whose connection string the application server stand-in's data names.
    /// </summary>
    public class SecurityGraphTests : IClassFixture<SecurityGraphTests.GraphDatabase>
    {
        // Ann (1) is in department 2 and holds no static role; each dynamic role matches her on
        // one kind of object of the graph. Role 23's rule reads the int StatusID as a string,
        // which matches no value.
        private const string Data = @"<BacchusServer>
  <Connection ID='main' Name='Main' ConnectionString='{0}' />
  <User ID='1' UserName='ann' PasswordHash='ann-pw' DepartmentID='2' LicenceType='MAX_USERS' />
  <Node ID='1' /><Node ID='2' ParentID='1' />
  <Role ID='20' ObjectType='DocumentChangeRequest' Commands='COMMAND_1024'><Definition><OrOperator>true</OrOperator><MatchConditions><MatchCondition><PropertyName>OwnerPersonID</PropertyName><MatchUserID>true</MatchUserID></MatchCondition></MatchConditions></Definition></Role>
  <Role ID='21' ObjectType='CopyHolder' Commands='COMMAND_1025'><Definition><OrOperator>true</OrOperator><MatchConditions><MatchCondition><PropertyName>PersonID</PropertyName><MatchUserID>true</MatchUserID></MatchCondition></MatchConditions></Definition></Role>
  <Role ID='22' ObjectType='Action' Commands='COMMAND_1026'><Definition><OrOperator>true</OrOperator><MatchConditions><MatchCondition><PropertyName>OwnerPersonID</PropertyName><MatchUserID>true</MatchUserID></MatchCondition></MatchConditions></Definition></Role>
  <Role ID='23' ObjectType='Document' Commands='COMMAND_1027'><Definition><OrOperator>true</OrOperator><MatchConditions><MatchCondition><PropertyName>DocumentRelatedDepartmentID</PropertyName><MatchDepartmentID>true</MatchDepartmentID></MatchCondition></MatchConditions></Definition>
    <Rule><AppliedToSecurableCommand>COMMAND_1032</AppliedToSecurableCommand><MatchConditions><MatchCondition><PropertyName>StatusID</PropertyName><MatchValue>1</MatchValue><ValueType>string</ValueType></MatchCondition></MatchConditions></Rule></Role>
  <Role ID='28' ObjectType='ReviewAction' Commands='COMMAND_1033'><Definition><OrOperator>true</OrOperator><MatchConditions><MatchCondition><PropertyName>ReviewerPersonID</PropertyName><MatchUserID>true</MatchUserID></MatchCondition></MatchConditions></Definition></Role>
  <Role ID='27' ObjectType='Comment' Commands='COMMAND_1031'><Definition><OrOperator>true</OrOperator><MatchConditions><MatchCondition><PropertyName>CreatedByPersonID</PropertyName><MatchUserID>true</MatchUserID></MatchCondition></MatchConditions></Definition></Role>
  <Role ID='24' ObjectType='Stage' Commands='COMMAND_1028'><Definition><OrOperator>true</OrOperator><MatchConditions><MatchCondition><PropertyName>OwnerPersonID</PropertyName><MatchUserID>true</MatchUserID></MatchCondition></MatchConditions></Definition></Role>
  <Role ID='25' ObjectType='Incident' Commands='COMMAND_1029'><Definition><OrOperator>true</OrOperator><MatchConditions><MatchCondition><PropertyName>OwnerPersonID</PropertyName><MatchUserID>true</MatchUserID></MatchCondition></MatchConditions></Definition></Role>
  <Role ID='26' ObjectType='IncidentLogItem' Commands='COMMAND_1030'><Definition><OrOperator>true</OrOperator><MatchConditions><MatchCondition><PropertyName>OwnerPersonID</PropertyName><MatchUserID>true</MatchUserID></MatchCondition></MatchConditions></Definition></Role>
</BacchusServer>";

        /// <summary>
        /// Revision 10 of document 5 (department 2) has a change request and a copy holder of
        /// Ann's and an action of Bob's (2); Ann's action 2 is on another revision; Ann's comment
        /// is on document 5, which comments name instead of the revision, and so is Bob's review 1,
        /// whose review action Ann is to review. Log item 30
        /// of Bob's is on Ann's stage 20 of Ann's incident 40.
        /// </summary>
        public class GraphDatabase : Database
        {
            /// <summary>
            /// Some rows match Ann only in a column the roles don't read. Document action 1 and log
            /// item 30 are created by Ann but owned by Bob, and roles 22 and 26 match
            /// OwnerPersonID, so COMMAND_1026 and COMMAND_1030 must not appear. Department 2 is the
            /// second of document 5's two departments, and the test still expects COMMAND_1027.
            /// </summary>
            public GraphDatabase()
                : base(
                    "CREATE TABLE Revision (ID int, DocumentID int, OwnerPersonID int, AuthorPersonID int, CreatedByPersonID int, StatusID int)",
                    "CREATE TABLE Document (ID int, DocumentTypeID int)",
                    "CREATE TABLE xDocumentDepartment (DocumentID int, DepartmentID int)",
                    "CREATE TABLE ChangeRequest (ID int, RaisedByPersonID int, OwnerPersonID int, RaisedAgainstRevisionID int)",
                    "CREATE TABLE DocumentNote (ID int, CreatedByPersonID int, DocumentID int)",
                    "CREATE TABLE DocumentReview (ID int, ReviewedByPersonID int, DocumentID int)",
                    "CREATE TABLE DocumentReviewAction (ID int, CreatedByPersonID int, ReviewerPersonID int, ReviewID int)",
                    "CREATE TABLE CopyHolder (ID int, PersonID int, RevisionID int)",
                    "CREATE TABLE NotifiedOnly (ID int, PersonID int, RevisionID int)",
                    "CREATE TABLE DocumentAction (ID int, CreatedByPersonID int, OwnerPersonID int, RevisionID int)",
                    "CREATE TABLE Incident (ID int, IncidentSourceTypeID int, RaisedAgainstDepartmentID int, RaisingPersonID int, OwnerPersonID int, CreatedByPersonID int)",
                    "CREATE TABLE IncidentNote (ID int, CreatedByPersonID int, IncidentID int)",
                    "CREATE TABLE IncidentStage (ID int, CreatedByPersonID int, OwnerPersonID int, IncidentID int)",
                    "CREATE TABLE IncidentStageAction (ID int, CreatedByPersonID int, OwnerPersonID int, IncidentStageID int)",
                    "INSERT INTO Revision VALUES (10, 5, 2, 2, 2, 1)",
                    "INSERT INTO Document VALUES (5, 7)",
                    "INSERT INTO xDocumentDepartment VALUES (5, 3), (5, 2)",
                    "INSERT INTO ChangeRequest VALUES (1, 2, 1, 10)",
                    "INSERT INTO CopyHolder VALUES (1, 1, 10)",
                    "INSERT INTO DocumentAction VALUES (1, 1, 2, 10), (2, 1, 1, 99)",
                    "INSERT INTO DocumentNote VALUES (1, 1, 5)",
                    "INSERT INTO DocumentReview VALUES (1, 2, 5)",
                    "INSERT INTO DocumentReviewAction VALUES (1, 2, 1, 1)",
                    "INSERT INTO Incident VALUES (40, 1, 2, 2, 1, 2)",
                    "INSERT INTO IncidentStage VALUES (20, 2, 1, 40)",
                    "INSERT INTO IncidentStageAction VALUES (30, 1, 2, 20)")
            {
                // Runs once for the class, before any test logs in, and overwrites any earlier
                // file in the base directory. string.Format fills the {0} in Data with the base
                // class's connection string. Data holds no other braces, so the format has nothing
                // else to parse.
                File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BacchusServer.xml"), string.Format(Data, ConnectionString));
            }
        }

        /// <summary>
        /// Logs Ann in anew on each call and asks for her permissions on one instance through that
        /// session, passing the user ID the login returned. The login names the connection by its
        /// Name, 'Main', while the permission query passes its ID, 'main'.
        /// </summary>
        private static SecurableCommandID[] Permissions(SecurableObjectType objectType, int instanceID)
        {
            var login = ApplicationServerClientProxy.DefaultInstance().Login(null, "ann", "ann-pw", "Main", new ServiceCallerArgs());
            return SecurityClient.GetInstance().GetInstanceSpecificPermissions(login.SessionID, objectType, login.UserID, instanceID, "main");
        }

        [Fact]
        public void DocumentRevision_GetsThePermissionsOfItsDepartmentsAndOfTheUsersChildren()
        {
            // 10 is the revision's ID, not document 5's. The comment and the review, which name
            // document 5 rather than the revision, are still expected to count.
            var permissions = Permissions(SecurableObjectType.Document, 10);

            // Traced through the rows: 1024 comes from change request 1, which Ann owns; 1025 from
            // her copy holder; 1027 from department 2; 1031 from note 1; and 1033 from review
            // action 1. 1026 is absent because action 1 is Bob's and Ann's action 2 is on revision
            // 99, and 1032 is absent because role 23's rule matches no value. Sorting makes the
            // server's order irrelevant, but a duplicate command would still fail the comparison.
            Assert.Equal(new[] { SecurableCommandID.COMMAND_1024, SecurableCommandID.COMMAND_1025, SecurableCommandID.COMMAND_1027, SecurableCommandID.COMMAND_1031, SecurableCommandID.COMMAND_1033 },
                permissions.OrderBy(c => c).ToArray());
        }

        [Fact]
        public void IncidentLogItem_GetsThePermissionsOfItsStageAndIncident()
        {
            // 30 is the log item's ID. Bob owns the item itself, so every expected command must
            // come from its stage or incident.
            var permissions = Permissions(SecurableObjectType.IncidentLogItem, 30);

            // 1028 comes from stage 20 and 1029 from incident 40, both owned by Ann. 1030 is
            // absent although Ann created log item 30, because role 26 matches its owner, Bob.
            Assert.Equal(new[] { SecurableCommandID.COMMAND_1028, SecurableCommandID.COMMAND_1029 }, permissions.OrderBy(c => c).ToArray());
        }
    }
}
