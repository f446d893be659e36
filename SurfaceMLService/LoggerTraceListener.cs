/*
 * Forwards trace messages to a data client as log data points. Each point carries the id given at
 * construction, the message prefixed with "SMLS: ", and the local time.
 */
using LadybugCore.Model;
using LadybugCore.Utilities;
using System;
using System.Diagnostics;

namespace SurfaceMLService
{
    internal class LoggerTraceListener : TraceListener
    {
        private Guid id;
        private DataClient? client;

        public LoggerTraceListener(DataClient? _client, Guid _id)
        {
            this.id = _id;
            this.client = _client;
        }

        public override void Write(string? message)
        {
            DataPoint log = new DataPoint
            {
                Id = this.id,
                Log = "SMLS: " + message,
                Timestamp = DateTime.Now
            };
            // With a null client the point is built and then silently dropped.
            this.client?.Write(log);
        }
        public override void WriteLine(string? message)
        {
            this.Write(message);
        }
    }
}
