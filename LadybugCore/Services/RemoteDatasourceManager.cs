/*
 * Routes records between the TCP clients of a DataServer and locally registered data sources.
 * Records received from clients are stored by type, and sessions and descriptors record which
 * client owns their ParentId. The Send methods only queue outgoing commands, configs and requests,
 * and a poller drains the queue every 10 ms. A queued record whose ParentId belongs to a connected
 * client is written to that client; any other record goes to local sources. Disconnecting a client
 * removes its ParentId entries, so later records for those ids fall back to local sources.
 */
using LadybugCore.Interfaces;
using LadybugCore.Model;
using LadybugCore.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using static LadybugCore.Model.RequestData;

namespace LadybugCore.Services
{
    // this class will be linking the routing between the client and the physical datasources connected
    // with remote RPC server methodolgy
    public class RemoteDatasourceManager : ICommandRouter
    {
        private DataServer Server;
        /// <summary>
        /// Receives configs, source descriptors and item metadata; DatasourceStore takes sessions,
        /// target status, command descriptors and ML models; Store takes data points.
        /// </summary>
        private IStore MetaStore;
        private IStore DatasourceStore;
        private IStore Store;

        //List of all current datasources 
        private IList<DataSource> localDataSources = new List<DataSource>();

        /// <summary>
        /// Maps a ParentId to the client that announced it, so queued records for that id go back
        /// over TCP.
        /// </summary>
        private ConcurrentDictionary<Guid,TcpClient> SessionToClientMap = new ConcurrentDictionary<Guid, TcpClient>(); 

        private ConcurrentQueue<Record> CommandQueue = new ConcurrentQueue<Record>();

        private FixedPeriodPoller CommandPoller;

        public RemoteDatasourceManager(DataServer server, IStore meta_store, IStore ds_store, IStore store)
        {
            this.Server = server;
            this.MetaStore = meta_store;
            this.DatasourceStore = ds_store;
            this.Store = store;

            server.RegisterConnectHandler(newClientHandler);
            server.RegisterDisconnectHandler(removedClientHandler);
            server.ReceivedRecord += ServerReceivedRecord;
            server.Start();


            CommandPoller = new FixedPeriodPoller("Command Poller", ProcessCommands, 10);
            CommandPoller.Continue();
        }

        public void RegisterDataSources(DataSource ds)
        {
            // Duplicates are ignored, so each source appears once and is disposed once in Dispose.
            if (!localDataSources.Contains(ds))
            {
                localDataSources.Add(ds);
            }
        }

        public void UnregisterDataSources(DataSource ds)
        {
            if (localDataSources.Contains(ds))
            {
                localDataSources.Remove(ds);
            }
        }

        public void SendCommand(DatasourceCommand record)
        {
            CommandQueue.Enqueue(record);    
        }

        public void SendConfig(DatasourceConfig record)
        {
            CommandQueue.Enqueue(record);
        }

        public void SendConfig(PenAndTouchConfig record)
        {
            CommandQueue.Enqueue(record);
        }

        public void SendRequest(RequestData record)
        {
            CommandQueue.Enqueue(record);
        }

        public void Dispose()
        {
            CommandPoller.Stop();

            // Disposal for the physical sources
            foreach (DataSource ds in localDataSources)
            {
                ds.Dispose();
            }

            Server.Dispose();
        }

        private void ProcessCommands()
        {
            Record rec;
            // Drains the whole queue on each tick rather than one record.
            while (CommandQueue.TryDequeue(out rec))
            {
                TcpClient client;

                if (SessionToClientMap.TryGetValue(rec.ParentId, out client))
                {
                    this.Server.Write(rec, client);
                }
                else 
                {
                    // A DatasourceCommand goes to every local source; any other record goes only
                    // to sources whose SourceId equals its ParentId, and it is dropped if none
                    // match.
                    var sources = localDataSources.Where(d => rec is DatasourceCommand || d.SourceId == rec.ParentId);

                    // forwarding command for the corresponding datasources
                    foreach (var sc in sources)
                    {
                        sc.SendCommand(rec);
                    }
                }
            }
        }

        private void ServerReceivedRecord(IList<Record> records, TcpClient client)
        {
            foreach (Record rec in records)
            {
                // A record can match more than one branch below, e.g. a DataSourceDescriptor both
                // maps its client and goes to MetaStore.
                if (rec is Session ||
                       rec is DataSourceDescriptor ||
                       rec is CommandDescriptor)
                {
                    // Assignment overwrites, so the latest client to announce a ParentId owns it.
                    SessionToClientMap[rec.ParentId] = client;
                }

                if (rec is DatasourceConfig || rec is DataSourceDescriptor || rec is DataItemMeta)
                {
                    MetaStore.Create(rec);
                }

                if (rec is Session || rec is McuTargetStatus || rec is CommandDescriptor || rec is MLModel)
                {
                    DatasourceStore.Create(rec);
                }

                if (rec is DataPoint)
                {
                    Store.Create(rec);   
                }
            }
        }

        private void removedClientHandler(object sender, TcpClient e)
        {
            // Removes every ParentId that was mapped to the closed client.
            foreach (var client in SessionToClientMap.Where(r => r.Value == e))
            {
                SessionToClientMap.Remove(client.Key,out TcpClient cl);
            }
        }

        private void newClientHandler(object sender, TcpClient e)
        {
            // Each new client is sent a descriptor request as soon as it connects.
            this.Server.Write(new RequestData { RequestId = REQUEST_ID.REQUEST_DESCRIPTOR }, e);
        }
    }
}
