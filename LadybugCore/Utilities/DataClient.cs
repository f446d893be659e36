using LadybugCore.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;

namespace LadybugCore.Utilities
{
    /// <summary>
    /// TCP client to a Ladybug DataServer. Once started it connects in the background, and again whenever the server
    /// comes back; what is written while no server is there is dropped.
    /// </summary>
    public class DataClient : IDisposable
    {
        /// <summary>
        /// Pause between connection attempts.
        /// </summary>
        private static readonly int RECONNECT_PERIOD_MS = 500;
        private readonly string address;
        private readonly int port;
        /// <summary>
        /// Guards tcpClient and stream, so Write never uses a stream that is being closed.
        /// </summary>
        private readonly object writeLock = new object();
        private TcpClient tcpClient;
        private NetworkStream stream;
        private volatile bool disposed;

        public event Action<IList<Record>> ReceivedRecord;

        public DataClient(string address, int port)
        {
            this.address = address;
            this.port = port;
        }

        /// <summary>
        /// Starts connecting; call it once the handlers of ReceivedRecord are registered, as a server
        /// asks a new client for its descriptors at once.
        /// </summary>
        public void Start()
        {
            // A background thread does not keep the process alive.
            new Thread(Run) { IsBackground = true, Name = "DataClient " + address + ":" + port }.Start();
        }

        public void Write(Record record)
        {
            Write(new List<Record> { record });
        }

        public void Write(IEnumerable<Record> records)
        {
            lock (writeLock)
            {
                // With no connection the records are dropped without notice.
                if (stream == null)
                {
                    return;
                }
                try
                {
                    RecordStream.Write(stream, records);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("DataClient: write failed: " + ex.Message);
                    // The lock is already held here. Closing makes the read loop in Run fail,
                    // which starts a new connection.
                    Close();
                }
            }
        }

        private void Run()
        {
            while (!disposed)
            {
                TcpClient client = new TcpClient();
                try
                {
                    client.Connect(address, port);
                    lock (writeLock)
                    {
                        tcpClient = client;
                        stream = client.GetStream();
                    }
                    IList<Record> records;
                    // Reading is not under writeLock, so writes can go on while a read is waiting.
                    // Null means the server ended the connection.
                    while ((records = RecordStream.Read(client.GetStream())) != null)
                    {
                        Receive(records);
                    }
                }
                catch (Exception)
                {
                    // no server yet, or the connection ended
                }
                lock (writeLock)
                {
                    Close();
                }
                client.Dispose();
                // No sleep once disposed, so the thread ends at once.
                if (!disposed)
                {
                    Thread.Sleep(RECONNECT_PERIOD_MS);
                }
            }
        }

        private void Receive(IList<Record> records)
        {
            try
            {
                // Handlers run on the connection thread; the next batch is read only after they
                // return.
                ReceivedRecord?.Invoke(records);
            }
            catch (Exception ex)
            {
                // a handler's failure does not end the connection
                Trace.WriteLine("DataClient: received record handler failed: " + ex.Message);
            }
        }

        private void Close()
        {
            stream = null;
            tcpClient?.Close();
            tcpClient = null;
        }

        public void Dispose()
        {
            // Set before closing, so the Run loop sees it when the read fails and stops
            // reconnecting.
            disposed = true;
            lock (writeLock)
            {
                Close();
            }
        }
    }
}
