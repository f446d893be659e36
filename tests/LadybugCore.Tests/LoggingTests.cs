/*
 * Checks the services that move log and data points between the store, the TCP server and outside
 * sinks: the server-side filter and broadcast service, the static LoggerService, the trace
 * listener, the ETW forwarder and the per-source text file writer. Each test feeds records or log
 * calls in at one end and waits for the effect at the other, since several of these services react
 * on other threads. The nested classes supply the translator, observable and event listener that
 * those services take.
 */
using LadybugCore.Model;
using LadybugCore.Services;
using LadybugCore.Utilities;
using System.Collections.Concurrent;
using System.Diagnostics.Tracing;
using Xunit;
using Record = LadybugCore.Model.Record;

namespace LadybugCore.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// Turns any object into a single APP_LOG point that carries its ToString text, and reads
        /// that text back from a point. Anything that is not a DataPoint maps back to null.
        /// </summary>
        private sealed class Translator : IDataTranslator
        {
            public IEnumerable<Record> TranslateToRecord(object obj) => new List<Record> { new DataPoint { Id = RequestData.APP_LOG, Log = obj.ToString() } };
            public object RecordToObj(Record rec) => (rec as DataPoint)?.Log;
        }

        /// <summary>
        /// Keeps only the observer it was subscribed with, so the test can push values straight to
        /// the subscriber.
        /// </summary>
        private sealed class Observable : IObservable<object>
        {
            public IObserver<object> Observer;
            public IDisposable Subscribe(IObserver<object> observer)
            {
                Observer = observer;
                return null;
            }
        }

        /// <summary>
        /// Collects every event from the single event source it enables at Verbose level. Sources
        /// with any other name stay disabled.
        /// </summary>
        private sealed class Listener : EventListener
        {
            public readonly ConcurrentQueue<EventWrittenEventArgs> Events = new ConcurrentQueue<EventWrittenEventArgs>();
            protected override void OnEventSourceCreated(EventSource source)
            {
                if (source.Name == "Microsoft.Surface.TouchAndPenFWs")
                    EnableEvents(source, EventLevel.Verbose);
            }
            protected override void OnEventWritten(EventWrittenEventArgs e) => Events.Enqueue(e);
        }

        [Fact]
        public void ServerDataFilterStoresDataPointsAndServiceBroadcastsTranslations()
        {
            using DataServer server = new DataServer(0);
            DataStore store = new DataStore();
            // Neither service is kept in a variable; each one acts only through the server and
            // store passed to it.
            new ServerDataFilter(store, server);
            Observable observable = new Observable();
            new ServerDataService(server, new Translator(), new List<IObservable<object>> { observable });
            server.Start();
            using DataClient client = new DataClient("127.0.0.1", server.Port);
            client.Start();
            ConcurrentQueue<Record> atClient = new ConcurrentQueue<Record>();
            client.ReceivedRecord += records => { foreach (Record r in records) atClient.Enqueue(r); };
            // OnNext is repeated until the client has connected, because a translation broadcast
            // before then has no client to reach.
            Assert.True(Wait.Until(() => { observable.Observer.OnNext("observed"); return Wait.Until(() => atClient.Any(), 100); }));
            Assert.Equal("observed", ((DataPoint)atClient.First()).Log);

            // Both records carry the SMLS Id, but the store ends up with a single DataPoint, so
            // the filter drops the descriptor.
            client.Write(new List<Record> { new DataPoint { Id = RequestData.SMLS, Log = "kept" }, new DataSourceDescriptor { Id = RequestData.SMLS } });
            Assert.True(Wait.Until(() => store.Read(RequestData.SMLS).Any()));
            Assert.IsType<DataPoint>(store.Read(RequestData.SMLS).Single());
        }

        [Fact]
        public void LoggerServiceAndTraceListenerStoreLogPoints()
        {
            DataStore store = new DataStore();
            // LoggerService writes through a static store, so this assignment affects every later
            // use of it in the test process.
            LoggerService.dataStore = store;
            Guid card = Guid.NewGuid();
            LoggerService.Error("failed", "module", card);
            LoggerService.Warning("careful");
            // An error with a card Id is stored under that Id, with the module appended after a
            // bar. A warning without a card lands under SAM_UART.
            DataPoint error = (DataPoint)store.Read(card).Single();
            Assert.Equal("USER_INPUT: |ERROR| failed |module", error.Log);
            Assert.Equal("USER_INPUT: |WARNING| careful", ((DataPoint)store.Read(RequestData.SAM_UART).Single()).Log);

            // The trace listener stores each line under the Id it was built with and prefixes the
            // text with "LADYBUG: ".
            new LadybugTraceListener(store, RequestData.LADYBUG).WriteLine("traced");
            Assert.Equal("LADYBUG: traced", ((DataPoint)store.Read(RequestData.LADYBUG).Single()).Log);
        }

        [Fact]
        public void LogEtwServiceWritesPenTouchLogsToItsEventSource()
        {
            using Listener listener = new Listener();
            DataStore store = new DataStore();
            LogEtwService.CreateInstance(store);
            store.Create(new List<Record>
            {
                new DataPoint { Id = RequestData.PENTOUCH, Log = "touch firmware log" },
                new DataPoint { Id = RequestData.PENTOUCH, Log = "LADYBUG: own log" },
                new DataPoint { Id = RequestData.LADYBUG, Log = "ladybug log" },
            });

            // The event name carries the log text. Of the three points, only the plain PENTOUCH
            // log must be forwarded. The sleep gives the other two time to appear before the test
            // asserts that they never did.
            Assert.True(Wait.Until(() => listener.Events.Any(e => e.EventName == "touch firmware log")));
            Thread.Sleep(100);
            Assert.DoesNotContain(listener.Events, e => e.EventName.Contains("LADYBUG") || e.EventName == "ladybug log");
        }

        [Fact]
        public void LogTextGenServiceAppendsLogsToTheFileOfTheirSource()
        {
            DataStore store = new DataStore();
            new LogTextGenService(store, new List<Guid> { RequestData.PENTOUCH });
            // The expected file name is the source name plus today's date in day_month_year form,
            // under LogDir.
            string file = LogTextGenService.LogDir + @"\" + "PENTOUCH_" + DateTime.Now.Date.ToString("dd_MM_yyyy") + ".txt";
            // A unique line stops text left in the same day's file by an earlier run from
            // satisfying the check.
            string line = "pen log " + Guid.NewGuid();
            store.Create(new DataPoint { Id = RequestData.PENTOUCH, Log = line, Timestamp = DateTime.Now });
            Assert.True(Wait.Until(() => File.Exists(file) && File.ReadAllText(file).Contains(line)));
            File.Delete(file);
        }
    }
}
