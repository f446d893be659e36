/*
 * Runs the service's life: ExecuteAsync calls Start, waits until the host cancels, then calls
 * Stop. Start opens two file-backed stores and one in-memory store. It hands all three, with the
 * logger and the Ladybug client, to the Windows-event data source, the PCC data source and, when
 * supported, the Predictive Hibernate data source. It also sends the host's power notifications
 * into the Windows-event source. A timed job trims and saves the data store every 15 minutes. Stop
 * undoes Start: notifications off, sources disposed, stores saved, trace listeners removed, client
 * last.
 */
using DataSourceLib;
using DataSourceLib.DataSources;
using LadybugCore.Interfaces;
using LadybugCore.Model;
using LadybugCore.Services;
using LadybugCore.Utilities;
using SurfaceMLService.Utilities;
using System.Diagnostics;
using static SurfaceMLService.Utilities.Win32API;

namespace SurfaceMLService
{
    /// <summary>
    /// The service: opens the stores, starts the data sources and hands them the host's power notifications.
    /// </summary>
    public class Worker : BGService
    {
        /// <summary>
        /// Id of the one data point written when a data store is first created; MaintainDataStore
        /// leaves it out of expiry, so it keeps the first version and time.
        /// </summary>
        public static readonly Guid SMLS_DATASTORE_CREATION_MARKER_GUID = new Guid("5E0F4C2B-3D0A-4B8E-9C61-2A7D3F1B9E40");

        private static readonly Guid PREDICTIVE_HIBERNATE_SOURCE_ID = new Guid("A3C2E7D1-5B64-4F0E-8D2A-6C1B9F4E7A35");
        private const string PCC_MODEL_RESOURCE = "SurfaceMLService.Models.pcc.onnx";
        private const string PREDICTIVE_HIBERNATE_MODEL_RESOURCE = "SurfaceMLService.Models.predictive_hibernate.onnx";
        /// <summary>
        /// Count of hour offsets PCC predicts for; Start lists the PCC model resource once per
        /// offset.
        /// </summary>
        private const int PCC_MODEL_HOUR_OFFSETS = 8;
        /// <summary>
        /// 15 * 60 * 1000 = 900000 ms, the period of MaintainDataStore.
        /// </summary>
        private const int DATASTORE_SAVE_PERIOD_MS = 15 * 60 * 1000;

        // data is kept as long as PCC's oldest input reaches back (15 days), with a day of margin
        private static readonly TimeSpan DATA_RETENTION = TimeSpan.FromDays(16);

        private readonly ILogger<Worker> logger;
        private readonly IConfiguration configuration;
        /// <summary>
        /// Written into the creation marker's Log and the startup trace line.
        /// </summary>
        private readonly string smlsVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

        private string dataStoreFile = "", metaStoreFile = "";
        /// <summary>
        /// Data and meta stores are loaded from and saved to dataStoreFile and metaStoreFile;
        /// ramStore has no file.
        /// </summary>
        private IStore? dataStore, metaStore, ramStore;
        private DataClient? client;
        private WindowsEventDataSource? windowsEventDataSource;
        private PccDataSource? pccDataSource;
        private PredictiveHibernateDataSource? predictiveHibernateDataSource;
        private TimedEventProcessor? dataStoreMaintenance;
        private readonly List<TraceListener> traceListeners = new List<TraceListener>();

        public Worker(IHostApplicationLifetime hostApplicationLifetime, ILogger<Worker> logger, IConfiguration configuration)
            : base(hostApplicationLifetime)
        {
            this.logger = logger;
            this.configuration = configuration;
        }

        /// <summary>
        /// Start runs on the host's call, then the task sleeps until stoppingToken is cancelled;
        /// the cancellation exception is swallowed so that Stop always follows a normal shutdown.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            Start();
            try
            {
                await Task.Delay(Timeout.Infinite, stoppingToken);
            }
            catch (OperationCanceledException)
            {
            }
            Stop();
        }

        private void Start()
        {
            // With no DataFolder setting, the folder is SurfaceMLService under the common
            // application data folder; CreateDirectory does nothing if it already exists.
            string dataFolder = configuration["DataFolder"]
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SurfaceMLService");
            Directory.CreateDirectory(dataFolder);
            dataStoreFile = Path.Combine(dataFolder, "SmlsDataStore.db");
            metaStoreFile = Path.Combine(dataFolder, "SmlsMetaStore.db");

            LogEventSource.Log.Startup();
            // Defaults to localhost:5050; a Ladybug:Port that is not a number makes int.Parse
            // throw and Start fail.
            client = new DataClient(configuration["Ladybug:Address"] ?? "localhost", int.Parse(configuration["Ladybug:Port"] ?? "5050"));
            traceListeners.Add(new LogEventSourceTraceListener());
            traceListeners.Add(new LoggerTraceListener(client, RequestData.SMLS));
            // The listeners go in before the stores are opened, so the trace lines below reach
            // both the event source and the client.
            Trace.Listeners.AddRange(traceListeners.ToArray());
            Trace.WriteLine("Worker: SurfaceMLService " + smlsVersion + " starting, data folder " + dataFolder);

            dataStore = new DataStore(dataStoreFile);
            dataStore.Load();
            metaStore = new DataStore(metaStoreFile);
            metaStore.Load();
            ramStore = new DataStore();

            // Only an empty or new store lacks the marker, so this branch runs once per store file
            // and saves it at once rather than waiting 15 minutes for maintenance.
            if (!dataStore.Read(SMLS_DATASTORE_CREATION_MARKER_GUID).Any())
            {
                dataStore.Create(new DataPoint { Id = SMLS_DATASTORE_CREATION_MARKER_GUID, Timestamp = DateTime.UtcNow, Log = smlsVersion });
                dataStore.Save(dataStoreFile);
            }

            // All three power-setting handlers and the suspend/resume handler below feed this one
            // source, so it must exist before registration.
            windowsEventDataSource = new WindowsEventDataSource(dataStore, metaStore, ramStore, logger, client);

            RegisterPowerSettingNotification(GUID_MONITOR_POWER_ON, windowsEventDataSource.UpdateMonitorState);
            RegisterPowerSettingNotification(GUID_ACDC_POWER_SOURCE, windowsEventDataSource.UpdateAcDcPowerSourceState);
            RegisterPowerSettingNotification(GUID_GLOBAL_USER_PRESENCE, windowsEventDataSource.UpdateGlobalUserPresenceSourceState);
            RegisterSuspendResumeNotification(PowerBroadcast);
            // Pulls the firmware's cached PSU transitions back to 16 days ago, the same window as
            // the retention.
            windowsEventDataSource.QuerySshAndPublishCachedPsuTransitions(DateTime.UtcNow - DATA_RETENTION);

            // FileName repeats the PCC resource 8 times joined by commas, one entry per hour
            // offset; PollRateMs 1800000 is 30 minutes.
            MLModel pccModel = new MLModel
            {
                Id = DataSourceDescriptor.PCC_TYPE_ID,
                Name = "PCC",
                DataSourceDescriptorId = DataSourceDescriptor.PCC_TYPE_ID,
                PollRateMs = 1800000,
                FileName = string.Join(",", Enumerable.Repeat(PCC_MODEL_RESOURCE, PCC_MODEL_HOUR_OFFSETS)),
                OutputBehaviorEnabled = true,
            };
            pccDataSource = new PccDataSource(pccModel, dataStore, metaStore, ramStore, logger, client);

            // On unsupported devices this field stays null, which Stop allows for with its
            // null-conditional Dispose.
            if (PredictiveHibernateDataSource.IsPredictiveHibernateFeatureSupported())
            {
                MLModel predictiveHibernateModel = new MLModel
                {
                    Id = PREDICTIVE_HIBERNATE_SOURCE_ID,
                    Name = "PredictiveHibernate",
                    DataSourceDescriptorId = PREDICTIVE_HIBERNATE_SOURCE_ID,
                    PollRateMs = 1800000,
                    FileName = PREDICTIVE_HIBERNATE_MODEL_RESOURCE,
                };
                predictiveHibernateDataSource = new PredictiveHibernateDataSource(predictiveHibernateModel, dataStore, metaStore, ramStore, logger, client);
            }

            // Maintenance starts only after every source exists.
            dataStoreMaintenance = new TimedEventProcessor(MaintainDataStore, "Worker-DataStoreMaintenance", false, DATASTORE_SAVE_PERIOD_MS);

            // the data sources listen to the client now: the Ladybug tool's descriptor request reaches them all
            client.Start();
        }

        /// <summary>
        /// Translates the host's PBT_ broadcast codes into the Windows-event source's
        /// suspend/resume states; any other code is ignored.
        /// </summary>
        private void PowerBroadcast(int eventType)
        {
            switch (eventType)
            {
                case PBT_APMSUSPEND:
                    windowsEventDataSource?.UpdateSuspendResumeState(WindowsEventDataSource.SuspendResumeState.Suspend, DateTime.UtcNow);
                    break;
                case PBT_APMRESUMESUSPEND:
                case PBT_APMRESUMEAUTOMATIC:
                    // Both resume codes share one case: PBT_APMRESUMEAUTOMATIC becomes
                    // ResumeAutomatic, PBT_APMRESUMESUSPEND becomes Resume.
                    windowsEventDataSource?.UpdateSuspendResumeState(eventType == PBT_APMRESUMEAUTOMATIC
                        ? WindowsEventDataSource.SuspendResumeState.ResumeAutomatic : WindowsEventDataSource.SuspendResumeState.Resume, DateTime.UtcNow);
                    // After each resume the PSU transitions are queried again, because the
                    // firmware may have cached new ones while the host slept.
                    windowsEventDataSource?.QuerySshAndPublishCachedPsuTransitions(DateTime.UtcNow - DATA_RETENTION);
                    break;
            }
        }

        /// <summary>
        /// Drops the data points past the retention (the creation marker stays) and saves the data store.
        /// </summary>
        private void MaintainDataStore()
        {
            // Returns without doing anything when no data store has been opened yet.
            if (dataStore == null)
            {
                return;
            }
            // The id list is built from the cache keys with the marker filtered out and copied by
            // ToList before removal starts; example: a point 17 days old on any other channel is
            // dropped, and one 15 days old stays.
            dataStore.RemoveExpiredDataPoints(DateTime.UtcNow - DATA_RETENTION,
                dataStore.ReadCache().Keys.Where(id => id != SMLS_DATASTORE_CREATION_MARKER_GUID).ToList());
            dataStore.Save(dataStoreFile);
        }

        private void Stop()
        {
            Trace.WriteLine("Worker: stopping");
            // Notifications are removed before the data sources are disposed, so later power
            // events no longer call into a disposed source.
            UnregisterSuspendResumeNotification(PowerBroadcast);
            if (windowsEventDataSource != null)
            {
                UnregisterPowerSettingNotification(GUID_MONITOR_POWER_ON, windowsEventDataSource.UpdateMonitorState);
                UnregisterPowerSettingNotification(GUID_ACDC_POWER_SOURCE, windowsEventDataSource.UpdateAcDcPowerSourceState);
                UnregisterPowerSettingNotification(GUID_GLOBAL_USER_PRESENCE, windowsEventDataSource.UpdateGlobalUserPresenceSourceState);
            }
            // The timer stops first, so its save no longer runs alongside the final saves below.
            dataStoreMaintenance?.Dispose();
            predictiveHibernateDataSource?.Dispose();
            pccDataSource?.Dispose();
            windowsEventDataSource?.Dispose();
            // Final save after the sources are disposed, so it holds what they wrote up to
            // shutdown.
            dataStore?.Save(dataStoreFile);
            metaStore?.Save(metaStoreFile);
            foreach (TraceListener listener in traceListeners)
            {
                Trace.Listeners.Remove(listener);
            }
            // The client goes last: trace listeners were removed just above, and one of them
            // writes through this client.
            client?.Dispose();
        }
    }
}
