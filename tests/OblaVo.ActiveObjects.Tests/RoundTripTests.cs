/*
 * Checks that channel work a business object does on the data-portal server side is carried in its
 * serialized form. The tests expect that work to be replayed when a remoting client deserializes
 * the object, but not when it is deserialized through the local portal. Each side runs as a
 * CrossAppDomainDelegate in a fresh AppDomain. Data crosses domains only through SetData and
 * GetData, and the object travels as BinaryFormatter bytes. FromServer runs the server side under
 * this assembly's config and returns the listener's bytes together with two facts the server side
 * observed.
 */
using System;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Formatters.Binary;
using OblaVo.Observer;
using Xunit;

namespace OblaVo.ActiveObjects.Tests
{
    /// <summary>
    /// CodeRunning keeps its answer for the process, so the server and the remoting client each run
    /// in an AppDomain of their own.
    /// </summary>
    public class RoundTripTests
    {
        /// <summary>
        /// Starts the collector in the test's own domain; the domains made by Run each have their
        /// own static state.
        /// </summary>
        public RoundTripTests() { Collector.Start(); }

        /// <summary>
        /// A deep copy by a binary round trip, so every type in the graph must be serializable.
        /// </summary>
        public static T Copy<T>(T graph)
        {
            return (T)FromBytes(ToBytes(graph));
        }

        static byte[] ToBytes(object graph)
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, graph);
            return stream.ToArray();
        }

        static object FromBytes(byte[] bytes)
        {
            return new BinaryFormatter().Deserialize(new MemoryStream(bytes));
        }

        /// <summary>
        /// Runs where the data portal's RemotingPortal is registered: channel work is buffered.
        /// </summary>
        static void OnServerSide()
        {
            // Done first, so the subscribe and publish below already run where the portal is
            // registered.
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(Csla.Server.Hosts.RemotingPortal), "RemotingPortal.rem", WellKnownObjectMode.SingleCall);

            var listener = new Listener();
            listener.SafeUnsubscribe("Active.Server");
            listener.SafeSubscribe("Active.Server", "Saved");
            listener.Publish("Active.Server", "Saved", 7);

            AppDomain.CurrentDomain.SetData("onServer", CodeRunning.OnServer());
            // The test expects 0 here: the subscription is buffered with the object rather than
            // entered in EventChannels.
            AppDomain.CurrentDomain.SetData("subscribers", EventChannels.GetSubscriberCount("Active.Server", "Saved"));
            // Serialized after the subscribe and publish, so the bytes carry that buffered work.
            AppDomain.CurrentDomain.SetData("bytes", ToBytes(listener));
        }

        static void OnClientSide()
        {
            // Deserializing under a config that selects the Remoting proxy replays the buffer, so
            // the copy records Saved=7 and, being subscribed again, hears the publish of 8 below.
            var copy = (Listener)FromBytes((byte[])AppDomain.CurrentDomain.GetData("bytes"));
            // A new Listener is only the sender; the entry lands in copy.Received through the
            // copy's replayed subscription.
            EventChannels.Publish("Active.Server", new Listener(), "Saved", 8);

            AppDomain.CurrentDomain.SetData("received", copy.Received.ToArray());
        }

        static AppDomain Run(CrossAppDomainDelegate work, string configFile, byte[] bytes)
        {
            // The new domain loads from this domain's base directory, so the test assemblies
            // resolve there too; the config file decides which data portal proxy it uses.
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configFile };
            AppDomain domain = AppDomain.CreateDomain(work.Method.Name, null, setup);
            domain.SetData("bytes", bytes);
            // The domain is returned still loaded, so callers can read what the work stored in it.
            domain.DoCallBack(work);
            return domain;
        }

        static byte[] FromServer(out bool onServer, out int subscribers)
        {
            // The server domain runs under this test's own config; only the client domain gets the
            // file that selects the Remoting proxy.
            AppDomain server = Run(OnServerSide, AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, null);
            onServer = (bool)server.GetData("onServer");
            subscribers = (int)server.GetData("subscribers");
            return (byte[])server.GetData("bytes");
        }

        [Fact]
        public void ChannelWorkBufferedOnTheServerIsReplayedOnTheClient()
        {
            bool onServer;
            int subscribers;
            byte[] bytes = FromServer(out onServer, out subscribers);
            string config = Path.Combine(Path.GetTempPath(), "OblaVo.ActiveObjects.Tests.client.config");
            // Setting CslaDataPortalProxy to Remoting is what makes the client domain a remoting
            // client.
            File.WriteAllText(config, "<configuration><appSettings><add key=\"CslaDataPortalProxy\" value=\"Remoting\" /></appSettings></configuration>");

            var received = (string[])Run(OnClientSide, config, bytes).GetData("received");

            Assert.True(onServer);
            Assert.Equal(0, subscribers);
            // 7 comes from the replayed server publish and 8 from the client-side publish, in that
            // order.
            Assert.Equal(new[] { "Active.Server:Saved=7", "Active.Server:Saved=8" }, received);
        }

        [Fact]
        public void NothingIsReplayedThroughTheLocalDataPortal()
        {
            bool onServer;
            int subscribers;
            // Deserialized in the test's own domain, where CodeRunning reports client and nothing
            // is replayed, so even the publish of 9 below is not heard.
            var copy = (Listener)FromBytes(FromServer(out onServer, out subscribers));

            EventChannels.Publish("Active.Server", new Listener(), "Saved", 9);

            Assert.True(CodeRunning.OnClient());
            Assert.Empty(copy.Received);
        }
    }
}
