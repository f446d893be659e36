/*
 * Checks the Ladybug data-source behaviour through a test source: publishing by storage mode, the
 * end of a timed collection, which configs and commands a source takes, the reply to a descriptor
 * request, CSV output at start, and routing by DatasourceManager. Tests that need the network use
 * Link, a loopback server and client pair. Every wait on background work goes through Wait.Until,
 * so the results depend on its timeouts.
 */
using LadybugCore.Model;
using LadybugCore.Services;
using LadybugCore.Utilities;
using System.Collections.Concurrent;
using System.Net.Sockets;
using Xunit;
using Record = LadybugCore.Model.Record;

namespace LadybugCore.Tests
{
    public class DataSourceTests
    {
        /// <summary>
        /// A server on a free loopback port that keeps what it receives, and a client connected to it.
        /// </summary>
        private sealed class Link : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port; the client reads the chosen one from
            /// Server.Port.
            /// </summary>
            public readonly DataServer Server = new DataServer(0);
            public readonly ConcurrentQueue<Record> Received = new ConcurrentQueue<Record>();
            public readonly DataClient Client;

            public Link()
            {
                bool connected = false;
                // Every record of every received batch is queued, so tests can filter by type with
                // OfType.
                Server.ReceivedRecord += (records, client) => { foreach (Record r in records) Received.Enqueue(r); };
                Server.RegisterConnectHandler((s, c) => connected = true);
                Server.Start();
                Client = new DataClient("127.0.0.1", Server.Port);
                Client.Start();
                // The link is usable only once the server has seen the connection; without this
                // wait, early records could be lost.
                Assert.True(Wait.Until(() => connected));
            }

            public void Dispose()
            {
                // The client is closed before the server.
                Client.Dispose();
                Server.Dispose();
            }
        }

        /// <summary>
        /// Each case gives the expected results for one mode: LOCAL_FILE stores but does not send,
        /// TCP_IP sends but does not store, LOCAL_AND_TCP does both.
        /// </summary>
        [Theory]
        [InlineData(DatasourceConfig.STORAGE_MODE.LOCAL_FILE, true, false)]
        [InlineData(DatasourceConfig.STORAGE_MODE.TCP_IP, false, true)]
        [InlineData(DatasourceConfig.STORAGE_MODE.LOCAL_AND_TCP, true, true)]
        public void PolledDataIsPublishedByStorageMode(DatasourceConfig.STORAGE_MODE mode, bool stored, bool sent)
        {
            using Link link = new Link();
            DataStore store = new DataStore(), metaStore = new DataStore();
            Guid id = Guid.NewGuid();
            TestSource.StoreConfig(metaStore, id, c => c.StorageMode = mode);
            TestSource source = new TestSource(id, store, metaStore, link.Client, autoStart: true);

            Assert.True(Wait.Until(() => source.Polls >= 3));
            // When sending is expected, the wait is up to 5000 ms for two points; otherwise it
            // runs for only 100 ms and must come back false.
            Assert.Equal(sent, Wait.Until(() => link.Received.OfType<DataPoint>().Count() >= 2, sent ? 5000 : 100));
            Assert.Equal(stored, store.Read(TestSource.CHANNEL).Count() >= 2);
            source.Dispose();
        }

        [Fact]
        public void CollectionEndsInPausedWhenItsDurationRunsOut()
        {
            DataStore store = new DataStore(), metaStore = new DataStore();
            Guid id = Guid.NewGuid();
            TestSource.StoreConfig(metaStore, id, c => c.CollectionDurationSeconds = 1);
            TestSource source = new TestSource(id, store, metaStore, autoStart: true);

            // A 1-second collection must switch to PAUSED within 3 seconds.
            Assert.True(Wait.Until(() => source.Config.CollectionMode == DatasourceConfig.COLLECTION_MODE.PAUSED, 3000));
            int polls = source.Polls;
            Thread.Sleep(100);
            // An unchanged poll count after 100 ms shows that polling stopped along with the mode
            // change.
            Assert.Equal(polls, source.Polls);
            source.Dispose();
        }

        [Fact]
        public void ConfigsAndCommandsForTheSourceReachIt()
        {
            DataStore store = new DataStore(), metaStore = new DataStore();
            Guid id = Guid.NewGuid();
            TestSource source = new TestSource(id, store, metaStore);
            Assert.Equal(DatasourceConfig.COLLECTION_MODE.PAUSED, source.Config.CollectionMode);
            Thread.Sleep(50);
            Assert.Equal(0, source.Polls);

            // The test expects this config not to be applied as given: the period reads 1000 and
            // the mode stays PAUSED.
            source.SendCommand(new DatasourceConfig { ParentId = id, PollPeriodms = 5, CollectionMode = DatasourceConfig.COLLECTION_MODE.POLL_AND_PUSH });
            Assert.Equal(1000, source.Config.PollPeriodms);
            Assert.Equal(DatasourceConfig.COLLECTION_MODE.PAUSED, source.Config.CollectionMode);

            // With a 20 ms period and no effective duration limit, polling starts and runs.
            source.SendCommand(new DatasourceConfig { ParentId = id, PollPeriodms = 20, CollectionDurationSeconds = int.MaxValue, CollectionMode = DatasourceConfig.COLLECTION_MODE.POLL_AND_PUSH });
            Assert.Equal(20, source.Config.PollPeriodms);
            Assert.True(Wait.Until(() => source.Polls >= 3));

            // A config for another id leaves the 20 ms period in place.
            source.SendCommand(new DatasourceConfig { ParentId = Guid.NewGuid(), PollPeriodms = 500, CollectionMode = DatasourceConfig.COLLECTION_MODE.PAUSED });
            Assert.Equal(20, source.Config.PollPeriodms);

            source.SendCommand(new DatasourceCommand { ParentId = id, CmdId = DatasourceCommand.READ_CMD });
            source.SendCommand(new DatasourceCommand { ParentId = Guid.NewGuid(), CmdId = DatasourceCommand.READ_CMD });
            // Of the two READ commands, only the one with this source's id is recorded.
            Assert.Single(source.Commands);
            source.Dispose();
        }

        [Fact]
        public void DescriptorRequestWritesDescriptorAndMetasToTheClient()
        {
            using Link link = new Link();
            DataStore store = new DataStore(), metaStore = new DataStore();
            Guid id = Guid.NewGuid();
            metaStore.Create(new DataItemMeta { Id = TestSource.CHANNEL, ParentId = id, UIName = "channel" });
            TestSource source = new TestSource(id, store, metaStore, link.Client);

            // The request reaches the source only through the client that the source was built
            // with.
            link.Server.Broadcast(new RequestData { RequestId = RequestData.REQUEST_ID.REQUEST_DESCRIPTOR });

            Assert.True(Wait.Until(() => link.Received.OfType<DataItemMeta>().Any()));
            // The descriptor and config are checked only after a meta has arrived, so they must
            // arrive no later than it.
            Assert.Contains(link.Received, r => r is DataSourceDescriptor && r.Id == id);
            Assert.Contains(link.Received, r => r is DatasourceConfig && r.ParentId == id);
            source.Dispose();
        }

        [Fact]
        public void TranslateToCsvWritesTheStoredPointsAtStart()
        {
            string output = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                DataStore store = new DataStore(), metaStore = new DataStore();
                Guid id = Guid.NewGuid();
                // The meta has no ParentId, yet its UIName still heads the CSV column.
                metaStore.Create(new DataItemMeta { Id = TestSource.CHANNEL, UIName = "Channel name" });
                store.Create(new DataPoint { Id = TestSource.CHANNEL, Val = 7.5, Log = "hello", Timestamp = new DateTime(2026, 3, 4, 5, 6, 7) });
                TestSource.StoreConfig(metaStore, id, c => { c.TranslateToCsv = true; c.OutputFile = output; });
                // Building and disposing the source at once is enough, so the CSV must be written
                // during start.
                new TestSource(id, store, metaStore).Dispose();

                string[] lines = File.ReadAllLines(output + ".csv");
                Assert.Equal(2, lines.Length);
                Assert.Equal("2026-03-04T05:06:07.0000000,\"Channel name\",7.5,\"hello\"", lines[1]);
            }
            finally
            {
                File.Delete(output + ".csv");
            }
        }

        [Fact]
        public void DatasourceManagerRoutesCommandsToAllAndConfigsToTheirSource()
        {
            DataStore store = new DataStore(), metaStore = new DataStore();
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            TestSource sourceA = new TestSource(a, store, metaStore), sourceB = new TestSource(b, store, metaStore);
            DatasourceManager manager = new DatasourceManager();
            manager.RegisterDataSources(sourceA);
            manager.RegisterDataSources(sourceB);

            manager.SendCommand(new DatasourceCommand { ParentId = a, CmdId = DatasourceCommand.READ_CMD });
            manager.SendConfig(new DatasourceConfig { ParentId = b, PollPeriodms = 300, CollectionMode = DatasourceConfig.COLLECTION_MODE.SUBSCRIBE });

            // Config delivery is waited for, so the manager may hand it on asynchronously.
            Assert.True(Wait.Until(() => sourceB.Config.PollPeriodms == 300));
            Assert.True(Wait.Until(() => sourceA.Commands.Count == 1));
            // The command with A's id leaves B's command list empty, and A keeps its 1000 ms
            // period because the config named only B.
            Assert.Empty(sourceB.Commands);
            Assert.Equal(1000, sourceA.Config.PollPeriodms);
            Assert.Equal(DatasourceConfig.COLLECTION_MODE.SUBSCRIBE, sourceB.Config.CollectionMode);

            manager.UnregisterDataSources(sourceA);
            manager.SendCommand(new DatasourceCommand { ParentId = a });
            Thread.Sleep(100);
            // After unregistering, a command to A's id no longer reaches it; 100 ms gives a late
            // delivery time to show.
            Assert.Single(sourceA.Commands);
            manager.Dispose();
        }
    }
}
