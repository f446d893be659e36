/*
 * Tests the TCP link between DataServer and DataClient over loopback, and the
 * RemoteDatasourceManager built on that link. Each test starts a server and attaches handlers that
 * copy arriving records into concurrent queues. Then it asserts on those queues through
 * Wait.Until, because delivery happens on other threads. A server created with port 0 gets its
 * port from the system, and the clients read it back through Port. The manager test also uses
 * TestSource to run one source behind a client and others in the same process.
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
    public class LinkTests
    {
        [Fact]
        public void RecordsTravelBothWaysAndClientsAreTracked()
        {
            using DataServer server = new DataServer(0);
            // Each record that reaches the server is queued together with the TcpClient it came
            // from, so a later step can send a reply to exactly that connection.
            ConcurrentQueue<(Record, TcpClient)> atServer = new ConcurrentQueue<(Record, TcpClient)>();
            ConcurrentQueue<TcpClient> connected = new ConcurrentQueue<TcpClient>(), disconnected = new ConcurrentQueue<TcpClient>();
            server.ReceivedRecord += (records, client) => { foreach (Record r in records) atServer.Enqueue((r, client)); };
            server.RegisterConnectHandler((s, c) => connected.Enqueue(c));
            server.RegisterDisconnectHandler((s, c) => disconnected.Enqueue(c));
            server.Start();

            // Both clients connect to the port the server chose. Their record handlers are
            // attached after Start, and no record is missed because the first broadcast waits for
            // both connections.
            DataClient first = new DataClient("127.0.0.1", server.Port), second = new DataClient("127.0.0.1", server.Port);
            first.Start();
            second.Start();
            ConcurrentQueue<Record> atFirst = new ConcurrentQueue<Record>(), atSecond = new ConcurrentQueue<Record>();
            first.ReceivedRecord += records => { foreach (Record r in records) atFirst.Enqueue(r); };
            second.ReceivedRecord += records => { foreach (Record r in records) atSecond.Enqueue(r); };
            Assert.True(Wait.Until(() => connected.Count == 2));
            // Each client must get exactly one record, so a broadcast delivered twice would fail
            // the check just as a missing one would.
            server.Broadcast(new RequestData { RequestId = RequestData.REQUEST_ID.REQUEST_GET });
            Assert.True(Wait.Until(() => atFirst.Count == 1 && atSecond.Count == 1));

            // One Write of a two-record list arrives as two queued entries. The connection on the
            // first entry is kept as the server's handle for this client.
            first.Write(new List<Record> { new DataPoint { Id = RequestData.SMLS, Log = "one" }, new DataSourceDescriptor { Name = "two" } });
            Assert.True(Wait.Until(() => atServer.Count == 2));
            Assert.Equal("one", ((DataPoint)atServer.First().Item1).Log);
            TcpClient firstAtServer = atServer.First().Item2;

            // A write to that one connection reaches only the first client: it goes to two records
            // while the second client stays at its single broadcast.
            server.Write(new DatasourceCommand { CmdId = DatasourceCommand.FLASH_CMD }, firstAtServer);
            Assert.True(Wait.Until(() => atFirst.Count == 2));
            Assert.Equal(DatasourceCommand.FLASH_CMD, ((DatasourceCommand)atFirst.Last()).CmdId);
            Assert.Single(atSecond);

            // a failing handler does not end the connection
            second.ReceivedRecord += records => throw new InvalidOperationException();
            // Two broadcasts take the second client from one record to three. The connect count
            // staying at two shows the client did not have to reconnect after its handler threw.
            server.Broadcast(new RequestData());
            server.Broadcast(new RequestData());
            Assert.True(Wait.Until(() => atSecond.Count == 3));
            Assert.Equal(2, connected.Count);

            // Disposing a client fires the server's disconnect handler once, and passes the same
            // TcpClient object that came with its records.
            first.Dispose();
            Assert.True(Wait.Until(() => disconnected.Count == 1));
            Assert.Same(firstAtServer, disconnected.Single());
            second.Dispose();
        }

        [Fact]
        public void ClientWritesSafelyWithoutServerAndConnectsWhenItComes()
        {
            // Nothing listens on this port yet, so the client starts with no server to reach.
            int port = Wait.FreePort();
            using DataClient client = new DataClient("127.0.0.1", port);
            client.Start();
            // This write happens while the client is unconnected, and the test only needs it not
            // to throw.
            client.Write(new DataPoint { Id = RequestData.SMLS, Log = "dropped" });

            using DataServer server = new DataServer(port);
            ConcurrentQueue<Record> received = new ConcurrentQueue<Record>();
            server.ReceivedRecord += (records, c) => { foreach (Record r in records) received.Enqueue(r); };
            server.Start();
            // Wait.Until re-evaluates its condition, so each outer attempt writes a fresh point
            // and gives it a short inner wait. This repeats until the client has connected.
            Assert.True(Wait.Until(() => { client.Write(new DataPoint { Id = RequestData.SMLS, Log = "sent" }); return Wait.Until(() => received.Any(), 100); }));
            // Only "sent" points may arrive, which shows that the point written before the server
            // existed is not delivered later.
            Assert.All(received, r => Assert.Equal("sent", ((DataPoint)r).Log));
        }

        [Fact]
        public void RemoteDatasourceManagerMapsSourcesToTheirClients()
        {
            // The manager takes three stores, and the assertions below show which record types end
            // up in which store.
            DataStore metaStore = new DataStore(), dsStore = new DataStore(), store = new DataStore();
            DataServer server = new DataServer(0);
            RemoteDatasourceManager manager = new RemoteDatasourceManager(server, metaStore, dsStore, store);

            // a remote source on the client side, announcing one command
            DataStore remoteStore = new DataStore(), remoteMeta = new DataStore();
            Guid remoteId = Guid.NewGuid(), localId = Guid.NewGuid();
            remoteMeta.Create(new CommandDescriptor { Id = Guid.NewGuid(), ParentId = remoteId, Name = "remote command" });
            // The remote source is set to TCP_IP storage and is handed the client, so its data
            // should travel to the manager instead of landing in remoteStore.
            TestSource.StoreConfig(remoteMeta, remoteId, c => c.StorageMode = DatasourceConfig.STORAGE_MODE.TCP_IP);
            DataClient client = new DataClient("127.0.0.1", server.Port);
            TestSource remote = new TestSource(remoteId, remoteStore, remoteMeta, client);
            TestSource local = new TestSource(localId, new DataStore(), new DataStore());
            // Only the local source is registered with the manager directly. The manager learns of
            // the remote one through the connection.
            manager.RegisterDataSources(local);
            client.Start();

            // on connect the manager asks for descriptors; what arrives lands in the stores for its type
            Assert.True(Wait.Until(() => dsStore.Where(r => r is CommandDescriptor).Any()));
            Assert.True(Wait.Until(() => metaStore.Read(remoteId).Any(r => r is DataSourceDescriptor)));
            Assert.Contains(metaStore.Where(r => r is DatasourceConfig), r => r.ParentId == remoteId);
            // A 20 ms poll period in POLL_AND_PUSH mode makes the remote source produce channel
            // data. That data must show up in the manager's store and never in remoteStore.
            remote.SendCommand(new DatasourceConfig { ParentId = remoteId, PollPeriodms = 20, CollectionMode = DatasourceConfig.COLLECTION_MODE.POLL_AND_PUSH });
            Assert.True(Wait.Until(() => store.Read(TestSource.CHANNEL).Any()));
            Assert.Empty(remoteStore.Read(TestSource.CHANNEL));

            // Commands are routed by ParentId: one goes over TCP to the remote source and the
            // other goes straight to the local one. Each source receives exactly one.
            manager.SendCommand(new DatasourceCommand { ParentId = remoteId, CmdId = DatasourceCommand.READ_CMD });
            manager.SendCommand(new DatasourceCommand { ParentId = localId, CmdId = DatasourceCommand.READ_CMD });
            Assert.True(Wait.Until(() => remote.Commands.Count == 1 && local.Commands.Count == 1));

            // a client that disconnects is forgotten: its source's commands go to the local sources
            client.Dispose();
            remote.Dispose();
            // This local source has the remote's Id. Once the manager has dropped the disconnected
            // client, commands for that Id go to it.
            TestSource fallback = new TestSource(remoteId, new DataStore(), new DataStore());
            manager.RegisterDataSources(fallback);
            // The command is resent until one reaches the fallback, because the manager notices
            // the disconnect on its own time. The disposed remote source keeps its single earlier
            // command.
            Assert.True(Wait.Until(() =>
            {
                manager.SendCommand(new DatasourceCommand { ParentId = remoteId, CmdId = DatasourceCommand.READ_CMD });
                return Wait.Until(() => fallback.Commands.Count > 0, 100);
            }));
            Assert.Single(remote.Commands);
            fallback.Dispose();
            local.Dispose();
            manager.Dispose();
        }
    }
}
