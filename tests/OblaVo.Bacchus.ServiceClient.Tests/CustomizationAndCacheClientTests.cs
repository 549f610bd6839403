/*
 * Checks label lookups and the general cache in both connection modes. Labels come from the data's
 * en-GB entries, reached either through a logged-in session or directly by connection ID.
 */
using System.Collections;
using Xunit;

namespace OblaVo.Bacchus.ServiceClient.Tests
{
    public class CustomizationAndCacheClientTests
    {
        [Theory, InlineData(false), InlineData(true)]
        public void ReadsLabelsWithAndWithoutASession(bool overTcp)
        {
            TestServer.Connect(overTcp);
            string sessionID = TestServer.Login("ann").SessionID;
            CustomizationClient client = CustomizationClient.GetInstance();

            Assert.Equal("Owner", client.GetLabel(sessionID, "Incident.OwnerPersonID", "en-GB", true));
            // Each part of the path is labelled: Incident becomes Case and OwnerPersonID becomes
            // Owner, giving Case.Owner.
            Assert.Equal("Case.Owner", client.GetDisplayPath(sessionID, "Incident.OwnerPersonID", "en-GB"));
            Assert.Equal("Case", client.GetLabelNoSession(TestServer.ConnectionID, "Incident", "en-GB", false));
            Assert.Equal("Case", client.GetCultureCache(sessionID, "en-GB")["Incident"]);
            // Without a session the connection ID goes to the connection's customisations.
            Hashtable labels = client.GetCultureCacheNoSession(TestServer.ConnectionID, "en-GB");
            Assert.Equal("Owner", labels["Incident.OwnerPersonID"]);
        }

        [Theory, InlineData(false), InlineData(true)]
        public void SharesTheServersCache(bool overTcp)
        {
            TestServer.Connect(overTcp);
            GeneralCacheClient cache = GeneralCacheClient.GetInstance();
            // A separate key per mode keeps each run's first Contains check independent of the
            // other run.
            string key = "key-" + overTcp;

            Assert.False(cache.Contains(key));
            cache.Add(key, 42);
            Assert.True(cache.Contains(key));
            Assert.Equal(42, cache.GetVal(key));
        }
    }
}
