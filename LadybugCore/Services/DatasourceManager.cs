/*
 * Queues commands, configs and requests from any thread and delivers them to registered data
 * sources on a 10 ms command poller. Each Send method enqueues and wakes the poller, and
 * ProcessCommands drains the queue and then pauses the poller until the next send.
 */
using LadybugCore.Interfaces;
using LadybugCore.Model;
using LadybugCore.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace LadybugCore.Services
{
    public class DatasourceManager : ICommandRouter, IDisposable
    {
        private FixedPeriodPoller CommandPoller;
        private DataClient client;
        private IList<DataSource> dataSources = new List<DataSource>();
        /// <summary>
        /// Concurrent so that Send calls on other threads can enqueue while the poller drains.
        /// </summary>
        private ConcurrentQueue<Record> CommandQueue = new ConcurrentQueue<Record>();
        public DatasourceManager(DataClient client = null)
        {
            this.client = client;

            CommandPoller = new FixedPeriodPoller("Command Poller", ProcessCommands, 10, true, null);
            CommandPoller.Continue();
        }

        /// <summary>
        /// A source that is already registered is not added a second time.
        /// </summary>
        public void RegisterDataSources(DataSource ds)
        {
            if (!dataSources.Contains(ds))
                dataSources.Add(ds);
        }
        public void UnregisterDataSources(DataSource ds)
        {
            if (dataSources.Contains(ds))
                dataSources.Remove(ds);
        }

        public void SendCommand(DatasourceCommand record)
        {
            CommandQueue.Enqueue(record);
            CommandPoller.Continue();
        }
        public void SendConfig(DatasourceConfig record)
        {
            CommandQueue.Enqueue(record);
            CommandPoller.Continue();
        }
        public void SendConfig(PenAndTouchConfig record)
        {
            CommandQueue.Enqueue(record);
            CommandPoller.Continue();
        }
        public void SendRequest(RequestData record)
        {
            CommandQueue.Enqueue(record);
            CommandPoller.Continue();
        }

        private void ProcessCommands()
        {
            // A DatasourceCommand goes to every source, and each source checks ParentId itself.
            // Any other record goes only to the source whose SourceId equals its ParentId, and is
            // dropped if none matches.
            while (CommandQueue.TryDequeue(out Record rec))
            {
                foreach (DataSource ds in dataSources.Where((d) => (rec is DatasourceCommand || d.SourceId == rec.ParentId)))
                    ds.SendCommand(rec);
            }
            // Paused once the queue is empty; the next Send resumes it.
            CommandPoller.Pause();

        }

        /// <summary>
        /// Disposes each registered source, which stops its poller.
        /// </summary>
        public void Dispose()
        {
            foreach (DataSource ds in dataSources)
                ds.Dispose();
        }
    }
}
