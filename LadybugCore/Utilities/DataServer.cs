/*
 * Accepts TCP connections on a background thread and gives each client its own receive thread,
 * which reads record batches through RecordStream and raises ReceivedRecord with the sending
 * client. The clients dictionary maps each connected client to its own write lock. Write and
 * Broadcast look that lock up there, so a write to a client that has left is dropped without
 * error. A client leaves the dictionary when its receive thread ends, and Disconnected follows.
 */
using LadybugCore.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace LadybugCore.Utilities
{
    /// <summary>
    /// TCP server for DataClients: each client's records come with the client that sent them.
    /// </summary>
    public class DataServer : IDisposable
    {
        private readonly TcpListener listener;
        /// <summary>
        /// Each value is the lock object that keeps concurrent writes to that client from
        /// interleaving their messages on its stream.
        /// </summary>
        private readonly ConcurrentDictionary<TcpClient, object> clients = new ConcurrentDictionary<TcpClient, object>();
        private event EventHandler<TcpClient> Connected;
        private event EventHandler<TcpClient> Disconnected;
        private volatile bool disposed;

        public event Action<IList<Record>, TcpClient> ReceivedRecord;

        /// <param name="port">the port to listen on, 0 for a free one (see Port after Start)</param>
        public DataServer(int port)
        {
            listener = new TcpListener(IPAddress.Any, port);
        }

        /// <summary>
        /// With port 0 the real port is known only after Start has bound the listener.
        /// </summary>
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void RegisterConnectHandler(EventHandler<TcpClient> handler)
        {
            Connected += handler;
        }

        public void RegisterDisconnectHandler(EventHandler<TcpClient> handler)
        {
            Disconnected += handler;
        }

        public void Start()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "DataServer accept" }.Start();
        }

        public void Write(Record record, TcpClient client)
        {
            if (!clients.TryGetValue(client, out object writeLock))
            {
                return;
            }
            lock (writeLock)
            {
                try
                {
                    RecordStream.Write(client.GetStream(), new List<Record> { record });
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("DataServer: write failed: " + ex.Message);
                    // Closing the client makes its receive thread's read fail, so that thread
                    // removes the client and raises Disconnected.
                    client.Close();
                }
            }
        }

        public void Broadcast(Record record)
        {
            // Keys is a snapshot, so clients joining or leaving during the loop do not disturb it.
            foreach (TcpClient client in clients.Keys)
            {
                Write(record, client);
            }
        }

        private void Accept()
        {
            while (!disposed)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // listener.Stop in Dispose makes AcceptTcpClient throw, which ends this
                    // thread.
                    return;
                }
                // The client is registered before Connected fires, so a Connected handler can
                // already write to it; the receive thread starts first, so records may arrive
                // before that handler has run.
                clients[client] = new object();
                new Thread(() => Receive(client)) { IsBackground = true, Name = "DataServer client" }.Start();
                Connected?.Invoke(this, client);
            }
        }

        private void Receive(TcpClient client)
        {
            try
            {
                IList<Record> records;
                while ((records = RecordStream.Read(client.GetStream())) != null)
                {
                    ReceivedRecord?.Invoke(records, client);
                }
            }
            catch (Exception)
            {
                // the connection ended
            }
            // The client is removed before Disconnected fires, so handlers no longer reach it
            // through Broadcast.
            clients.TryRemove(client, out _);
            client.Close();
            Disconnected?.Invoke(this, client);
        }

        public void Dispose()
        {
            disposed = true;
            listener.Stop();
            // Closing each client ends its receive thread, which then raises Disconnected.
            foreach (TcpClient client in clients.Keys)
            {
                client.Close();
            }
        }
    }
}
