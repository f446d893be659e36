/*
 * Trace listener that stores each trace message as a DataPoint under a fixed Id, with the prefix
 * "LADYBUG: " so that LogEtwService skips it.
 */
using LadybugCore.Interfaces;
using LadybugCore.Model;
using System;
using System.Diagnostics;

namespace LadybugCore.Utilities
{
    public class LadybugTraceListener : TraceListener
    {
        private Guid dataId;
        private IStore dataStore;
        
            public LadybugTraceListener(IStore data_store, Guid data_id)
            : base()
        {
            dataStore = data_store;
            dataId = data_id;
        }
        public override void Write(string message)
        {
            DataPoint dp = new DataPoint
            {
                Id = dataId,
                Log = "LADYBUG: " + message,
                Timestamp = DateTime.Now
            };
            dataStore.Create(dp);
        }

        /// <summary>
        /// No line break is added; each line becomes its own DataPoint, just as with Write.
        /// </summary>
        public override void WriteLine(string message)
        {
            Write(message);
        }

    }
}
