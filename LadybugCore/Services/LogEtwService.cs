/*
 * Forwards log records created in a data store to ETW event sources. It subscribes to the store's
 * Created event, queues the records, and drains the queue on a background task. Only DataPoints
 * whose Id maps to an event source are written. CreateInstance returns the single instance built
 * on the first call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Threading.Tasks;
using LadybugCore.Interfaces;
using LadybugCore.Model;

namespace LadybugCore.Services
{
    public class LogEtwService
    {
        private static readonly object SingletonLock = new object();

        private readonly ConcurrentQueue<Record> recordsQueue = new ConcurrentQueue<Record>();
        private Task sendEtwTask = null;

        private static LogEtwService _instance;

        private readonly Dictionary<Guid, EventSource> eventSourceDictionary;

        public static LogEtwService CreateInstance(IStore dataStore)
        {
            lock (SingletonLock)
            {
                // Later calls return the first instance and ignore their dataStore, so only the
                // first store is subscribed.
                if (_instance != null)
                    return _instance;
                return _instance = new LogEtwService(dataStore);
            }
        }

        private LogEtwService(IStore dataStore)
        {
            // Maps a DataPoint Id to the event source that receives its log text; only the
            // PENTOUCH id is mapped.
            eventSourceDictionary = new Dictionary<Guid, EventSource>
            {
                {RequestData.PENTOUCH, new PenAndTouchEventSource()}
            };

            dataStore.Created += DataStoreCreatedEvent;
        }

        private void DataStoreCreatedEvent(IEnumerable<Record> records)
        {
            if (records != null)
            {
                foreach (var record in records)
                {
                    recordsQueue.Enqueue(record);
                }
            }

            // A new task starts only when none is running, so only one task drains at a time; its
            // loop picks up records queued while it runs.
            if (sendEtwTask == null || sendEtwTask.IsCompleted)
            {
                sendEtwTask = new Task(LogRecordsAsEtw);
                sendEtwTask.Start();
            }
        }

        private void LogRecordsAsEtw()
        {
            while (recordsQueue.Count > 0)
            {
                if (recordsQueue.TryDequeue(out Record record))
                {
                    var dataPoint = record as DataPoint;

                    // Messages containing "LADYBUG", such as those from LadybugTraceListener,
                    // which adds the prefix "LADYBUG: ", are not forwarded.
                    if (dataPoint != null && eventSourceDictionary.ContainsKey(dataPoint.Id) &&
                        !dataPoint.Log.Contains("LADYBUG"))
                    {
                        eventSourceDictionary[dataPoint.Id].Write(dataPoint.Log);
                    }
                }
            }
        }
    }
}
