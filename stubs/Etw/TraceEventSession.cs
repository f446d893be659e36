// Stand-in for the real-time ETW session of Microsoft.Diagnostics.Tracing.TraceEvent, which needs Windows ETW.
// Same names; a test's own call to TraceEventSession.RaiseProviderEvent hands an event to the callbacks of every
// session that enabled its provider, on the thread that runs Source.Process().
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Diagnostics.Tracing
{
    public enum TraceEventLevel
    {
        Verbose = 5,
    }

    public class TraceEvent
    {
        private readonly IDictionary<string, object> payload;

        public TraceEvent(Guid providerGuid, int id, DateTime timeStamp, IDictionary<string, object> payload)
        {
            ProviderGuid = providerGuid;
            ID = id;
            TimeStamp = timeStamp;
            this.payload = payload;
        }

        public Guid ProviderGuid { get; }
        public int ID { get; }
        public DateTime TimeStamp { get; }

        /// <summary>
        /// The payload field of that name, null when the event has none.
        /// </summary>
        public object PayloadByName(string propertyName)
        {
            return payload.TryGetValue(propertyName, out object value) ? value : null;
        }

        public string PayloadStringByName(string propertyName)
        {
            return PayloadByName(propertyName)?.ToString();
        }
    }

    public class TraceEventParser
    {
        internal event Action<TraceEvent> All;

        public void AddCallbackForProviderEvents(Func<string, string, bool> eventsToObserve, Action<TraceEvent> callback)
        {
            All += callback;
        }

        internal void Dispatch(TraceEvent traceEvent)
        {
            All?.Invoke(traceEvent);
        }
    }

    public class TraceEventDispatcher
    {
        private readonly BlockingCollection<TraceEvent> queue = new BlockingCollection<TraceEvent>();
        private readonly CancellationTokenSource stop = new CancellationTokenSource();

        public TraceEventParser Dynamic { get; } = new TraceEventParser();

        internal void Enqueue(TraceEvent traceEvent)
        {
            queue.Add(traceEvent);
        }

        /// <summary>
        /// Hands the session's events to the callbacks until StopProcessing().
        /// </summary>
        public bool Process()
        {
            try
            {
                foreach (TraceEvent traceEvent in queue.GetConsumingEnumerable(stop.Token))
                {
                    Dynamic.Dispatch(traceEvent);
                }
            }
            catch (OperationCanceledException)
            {
            }
            return true;
        }

        public void StopProcessing()
        {
            stop.Cancel();
        }
    }
}

namespace Microsoft.Diagnostics.Tracing.Session
{
    public enum TraceEventSessionOptions
    {
        Create = 1,
    }

    public class TraceEventSession : IDisposable
    {
        private static readonly ConcurrentDictionary<TraceEventSession, byte> sessions = new ConcurrentDictionary<TraceEventSession, byte>();
        private readonly ConcurrentDictionary<Guid, byte> providers = new ConcurrentDictionary<Guid, byte>();

        public TraceEventSession(string sessionName, TraceEventSessionOptions options)
        {
            sessions[this] = 0;
        }

        public TraceEventDispatcher Source { get; } = new TraceEventDispatcher();

        public bool EnableProvider(Guid providerGuid, TraceEventLevel providerLevel, ulong matchAnyKeywords)
        {
            return providers.TryAdd(providerGuid, 0);
        }

        /// <summary>
        /// Raises a provider event in every session that enabled the provider (a test's own call).
        /// </summary>
        public static void RaiseProviderEvent(Guid providerGuid, int id, DateTime timeStamp, IDictionary<string, object> payload)
        {
            TraceEvent traceEvent = new TraceEvent(providerGuid, id, timeStamp, payload);
            foreach (TraceEventSession session in sessions.Keys)
            {
                if (session.providers.ContainsKey(providerGuid))
                {
                    session.Source.Enqueue(traceEvent);
                }
            }
        }

        public void Dispose()
        {
            sessions.TryRemove(this, out _);
            Source.StopProcessing();
        }
    }
}
