/*
 * Publishes the service's log output as ETW events under a fixed provider name. One shared event
 * source offers a startup event and two verbose string events, and a trace listener forwards its
 * Write and WriteLine calls to the trace-log event.
 */
using System.Diagnostics;
using System.Diagnostics.Tracing;

namespace SurfaceMLService
{
    #region Event Source
    [EventSource(Name = "SurfaceMachineLearningService")]
    internal sealed class LogEventSource : EventSource
    {
        public static LogEventSource Log = new LogEventSource();

        [Event(1, Message = "Starting up.", Level = EventLevel.Informational)]
        public void Startup()
        {
            WriteEvent(1);
        }

        [Event(2, Level = EventLevel.Verbose)]
        public void EventLog(string log)
        {
            // The id passed to WriteEvent must match the id in the Event attribute, or the payload
            // is recorded under the wrong event.
            WriteEvent(2, log);
        }

        [Event(3, Level = EventLevel.Verbose)]
        public void TraceLog(string log)
        {
            WriteEvent(3, log);
        }
    }
    #endregion
    #region Event Listener
    internal class LogEventSourceTraceListener : TraceListener
    {
        public override void Write(string message)
        {
            LogEventSource.Log.TraceLog(message);
        }

        public override void WriteLine(string message)
        {
            // No newline is added, so WriteLine and Write produce the same event.
            Write(message);
        }
    }
    #endregion
}
