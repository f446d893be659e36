using LadybugCore.Interfaces;
using LadybugCore.Model;
using LadybugCore.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using SurfaceMLService;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Reflection;
using Xunit;
using Record = LadybugCore.Model.Record;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SurfaceMLService.Tests
{
    /// <summary>
    /// The service's host started in-process on a temporary data folder, with the Ladybug address and port it is given.
    /// </summary>
    public sealed class ServiceHost : IDisposable
    {
        public readonly string DataFolder;
        private IHost host;

        public ServiceHost(string dataFolder = null, int ladybugPort = 0)
        {
            // Each host gets its own temporary folder unless one is passed; passing the folder of
            // an earlier host makes this host load the store that host saved.
            DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "smls-" + Guid.NewGuid());
            // A ladybugPort of 0 is replaced by Wait.FreePort().
            host = Program.CreateHostBuilder(new[]
            {
                "--DataFolder", DataFolder,
                "--Ladybug:Address", "127.0.0.1",
                "--Ladybug:Port", (ladybugPort == 0 ? LadybugCore.Tests.Wait.FreePort() : ladybugPort).ToString(),
            }).Build();
            // Blocks until the host has started, so callers can read Store right after
            // construction.
            host.StartAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Single throws unless exactly one Worker is registered as a hosted service.
        /// </summary>
        public Worker Worker => host.Services.GetServices<IHostedService>().OfType<Worker>().Single();

        /// <summary>
        /// The live data store of the running service.
        /// </summary>
        public IStore Store => Field<IStore>(Worker, "dataStore");

        /// <summary>
        /// A private field of one of the service's objects, as the service joined them.
        /// </summary>
        public static T Field<T>(object owner, string name)
        {
            // Only instance fields declared on the runtime type are found, not private fields of
            // base classes; a missing name gives null from GetField and then a
            // NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Writes the data store file the service will load, with the given points.
        /// </summary>
        public static string Seed(params DataPoint[] points)
        {
            string dataFolder = Path.Combine(Path.GetTempPath(), "smls-" + Guid.NewGuid());
            Directory.CreateDirectory(dataFolder);
            DataStore store = new DataStore();
            store.Create(points.Cast<Record>().ToList());
            // This file name must match the one Stop reads back.
            store.Save(Path.Combine(dataFolder, "SmlsDataStore.db"));
            return dataFolder;
        }

        /// <summary>
        /// Stops the service, which saves its stores, and returns the saved data store.
        /// </summary>
        public DataStore Stop()
        {
            // The null checks let Stop run twice, as happens when Dispose follows an explicit
            // Stop.
            host?.StopAsync().GetAwaiter().GetResult();
            host?.Dispose();
            host = null;
            // the telemetry managers keep their event sources after the service stops; one process runs one service,
            // so the next host's sources of the same names need these gone
            foreach (EventSource source in EventSource.GetSources().Where(s => s.Name.StartsWith("Microsoft.Surface.SMLS.")))
                source.Dispose();
            // The file is read on every call, even when the host was already stopped, so this
            // fails if the service saved nothing.
            DataStore saved = new DataStore(Path.Combine(DataFolder, "SmlsDataStore.db"));
            saved.Load();
            return saved;
        }

        public void Dispose()
        {
            Stop();
            // Deletes the folder recursively, including a folder that was passed in.
            Directory.Delete(DataFolder, true);
        }
    }

    /// <summary>
    /// Collects the Trace lines written while it lives.
    /// </summary>
    public sealed class TraceLines : TraceListener
    {
        public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();

        public TraceLines()
        {
            // Registered globally until disposed; without Dispose it keeps collecting lines from
            // later tests.
            Trace.Listeners.Add(this);
        }

        public bool Contains(string text) => Lines.Any(l => l.Contains(text));

        /// <summary>
        /// Each Write is queued as its own entry, so text split across several Writes won't match
        /// in Contains.
        /// </summary>
        public override void Write(string message) => Lines.Enqueue(message);

        public override void WriteLine(string message) => Lines.Enqueue(message);

        protected override void Dispose(bool disposing)
        {
            Trace.Listeners.Remove(this);
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Receives the events of the event sources of one name, those there now and those made later.
    /// </summary>
    public sealed class SourceListener : EventListener
    {
        public readonly ConcurrentQueue<EventWrittenEventArgs> Events = new ConcurrentQueue<EventWrittenEventArgs>();
        private readonly string sourceName;

        public SourceListener(string sourceName)
        {
            this.sourceName = sourceName;
            // The base constructor reports existing sources before sourceName is set, which is why
            // the check below skips null; this loop reports them again once the name is known.
            foreach (EventSource source in EventSource.GetSources())
                OnEventSourceCreated(source);
        }

        protected override void OnEventSourceCreated(EventSource source)
        {
            if (sourceName != null && source.Name == sourceName)
                EnableEvents(source, EventLevel.Verbose, EventKeywords.All);
        }

        protected override void OnEventWritten(EventWrittenEventArgs e) => Events.Enqueue(e);

        /// <summary>
        /// A payload field of an event, by name.
        /// </summary>
        public static object Field(EventWrittenEventArgs e, string name) => e.Payload[e.PayloadNames.IndexOf(name)];
    }
}
