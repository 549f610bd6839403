/*
 * Checks reference lookups and SQL building in both modes against the data's Column entries. In
 * the data, Incident.OwnerPersonID holds the values 1 2 2 and Document.AuthorPersonID holds 2,
 * both referencing Person.
 */
using System.Collections.Generic;
using OblaVo.Filters.Conditions;
using OblaVo.QueryBuilder;
using Xunit;

namespace OblaVo.Bacchus.ServiceClient.Tests
{
    public class MetadataClientTests
    {
        [Theory, InlineData(false), InlineData(true)]
        public void FindsReferencesAndBuildsSql(bool overTcp)
        {
            TestServer.Connect(overTcp);
            MetadataClient client = MetadataClient.GetInstance();

            Assert.Equal(new object[] { "Incident.OwnerPersonID", "Document.AuthorPersonID" }, client.GetColumnsReferencingObject(TestServer.ConnectionID, "Person").ToArray());
            Assert.True(client.IsItemReferenced(TestServer.ConnectionID, "Person", 1));
            // No column holds 3, so Person 3 is unreferenced.
            Assert.False(client.IsItemReferenced(TestServer.ConnectionID, "Person", 3));
            // For items 2 and 3: value 2 appears twice in OwnerPersonID and once in
            // AuthorPersonID, and 3 never appears.
            Assert.Equal(new Dictionary<string, int> { { "Incident.OwnerPersonID", 2 }, { "Document.AuthorPersonID", 1 } },
                client.GetReferencesToObject(TestServer.ConnectionID, "Person", 2, 3));
            Assert.Equal(new[] { "Incident.Cost" }, client.GetConfidentialFields(TestServer.ConnectionID));

            // -3 is the token for the current user, here user 1.
            Condition condition = new SimpleCondition("Incident.StatusID", "eq", 3) & new SimpleCondition("Incident.OwnerPersonID", "eq", -3);
            // The two conditions are joined with And, each column is written as its bracketed
            // mapped name, and the select list follows the fields in the order given.
            Assert.Equal("SELECT [Incident.Title], [Incident.StatusID] FROM [Incident] WHERE [Status] = 3 And [OwnerPerson.ID] = 1",
                client.BuildSql(TestServer.ConnectionID, 1, 2, "Incident", condition, "Incident.Title", "Incident.StatusID"));
            Assert.Equal("SELECT [Incident.Title] FROM [Incident] WHERE [Status] = 3 And [OwnerPerson.ID] = 1",
                client.BuildSql(TestServer.ConnectionID, 1, 2, "Incident", condition, new FieldCollection(new Field("Incident.Title"))));
            // With no fields the select list is *.
            Assert.Equal("SELECT * FROM [Incident] WHERE [Status] = 3 And [OwnerPerson.ID] = 1", client.BuildSql(TestServer.ConnectionID, 1, 2, "Incident", condition));
        }
    }
}
