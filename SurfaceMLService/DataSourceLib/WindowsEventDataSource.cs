/*
 * Collects power-related state on Windows and publishes it as DataPoint records through the base
 * DataSource's PublishData. Values come from three places: PowerManager properties read on demand,
 * static state fields that callers set through the Update methods, and kernel power events from an
 * ETW trace session. The constructor registers the data item metadata, seeds the static fields and
 * subscribes to charge changes. It then publishes a first snapshot and, when
 * IsPredictiveHibernateFeatureSupported returns true, starts the trace session on a background
 * thread. That thread's callback raises the static CsEnteredEvent and CsExitEvent, whose instance
 * handlers turn each event into records. Dispose must run to detach those handlers and stop the
 * trace thread before the session is released.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Diagnostics.Tracing;
using Microsoft.Diagnostics.Tracing.Session;
using Microsoft.Extensions.Logging;
using static SurfaceCommonHeaders.Battery;
using static SurfaceCommonHeaders.StandardTypes;
using SurfaceMLService.Devices;
using SurfaceMLService.Utilities;
using static SurfaceMLService.Utilities.Win32API;
using Windows.System.Power;
using LadybugCore;
using LadybugCore.Interfaces;
using LadybugCore.Model;
using LadybugCore.Services;
using LadybugCore.Utilities;
using DataSourceLib.DataSources;

namespace DataSourceLib
{
    public class WindowsEventDataSource : DataSource
    {
        /// <summary>
        /// ETW session names are system-wide, so this fixed name identifies the listener session
        /// across processes, not just within this instance.
        /// </summary>
        private static readonly string SMLS_TRACE_LISTENER_SESSION_NAME = "SMLS_Trace_Listener";
        /// <summary>
        /// Passed to the base constructor as this source's identifier.
        /// </summary>
        private static Guid WINDOWSEVENT_SOURCE_ID = new Guid("8A0B84CA-1F96-4A87-97C8-3B4D9F0287BE");
        
        /// <summary>
        /// These two ids are registered by the constructor alongside the RequestData items; their
        /// values come from UpdateGlobalUserPresenceSourceState and UpdateSuspendResumeState, read
        /// back by QueryWindows.
        /// </summary>
        public static Guid POWER_BROADCAST_GLOBAL_USER_PRESENCE = new Guid("C359542B-EDFD-44EA-B3DC-0EA81F2EAA01");
        public static Guid POWER_BROADCAST_APM_SUSPEND_RESUME = new Guid("3DCD1695-D317-4925-B991-A5A95C19374A");

        // Reason
        public static Guid CS_ENTRY_REASON = new Guid("F7ABA78C-8ED9-412C-BB8C-19819F85E19F");
        // ScenarioInstanceIdV2
        public static Guid CS_ENTRY_INSTANCE_ID_V2 = new Guid("B216DCD9-4E51-4050-9C9D-A96A95E8128C");
        // BootId
        public static Guid CS_ENTRY_BOOT_ID = new Guid("0D603A71-1F9F-4FDC-BBD7-10A0DB4B9C1D");

        // Reason
        public static Guid CS_EXIT_REASON = new Guid("C353F894-5BB2-4C19-A33F-A4687912AB86");
        // ScenarioInstanceIdV2
        public static Guid CS_EXIT_INSTANCE_ID_V2 = new Guid("E5D0B23F-9789-4F03-A9B6-7C43608A6763");
        // BootId
        public static Guid CS_EXIT_BOOT_ID = new Guid("90947BC8-F625-4068-99BE-F42DB73FCF0F");
        // Duration
        public static Guid CS_EXIT_DURATION_IN_US = new Guid("8E475B8C-6A0F-4B18-8C39-854B772FE914");
        // EnergyDrain
        public static Guid CS_EXIT_ENERGY_DRAIN = new Guid("4126C38A-C244-447C-BB67-2C62AE25E4C9");
        // ScreenOffDuration
        public static Guid CS_EXIT_SCREEN_OFF_DURATION_IN_US = new Guid("DD860A16-A3F6-4665-BD92-A7D61D6D3A4F");
        // SleepDuration
        public static Guid CS_EXIT_SLEEP_DURATION_IN_US = new Guid("9F6F3B2A-C93A-443E-B834-A7407FC5C54E");
        
        public static readonly long RS_ENTRY_SCENARIOINSTANCEIDV2_INCREMENT = 2;

        /// <summary>
        /// Ids that the constructor registers from RequestData, each answered in QueryWindows
        /// either by reading PowerManager or by reading a static state field.
        /// </summary>
        private static List<Guid> WindowsEventDataItems = new List<Guid>
        {
            RequestData.POWER_MANAGER_POWER_SUPPLY_STATUS,
            RequestData.POWER_MANAGER_REMAINING_CHARGE_PERCENT,
            RequestData.POWER_BROADCAST_MONITOR_STATUS,
            RequestData.POWER_BROADCAST_ACDC_POWER_SOURCE_STATUS
        };

        /// <summary>
        /// Provider that RegisterCSEntryEventAction enables on the trace session; the callback
        /// ignores events whose ProviderGuid differs from it.
        /// </summary>
        public static readonly Guid KERNEL_POWER_LOCAL_PROVIDER_GUID = new Guid(0x331c3b3a, 0x2005, 0x44c2,
            new byte[] { 0xac, 0x5e, 0x77, 0x22, 0x0c, 0x37, 0xd6, 0xb4 });

        public static readonly Guid KERNEL_POWER_TELEMETRY_PROVIDER_GUID = new Guid("63bca7a1-77ec-4ea7-95d0-98d3f0c0ebf7");
        public static readonly Guid SYSMAIN_PROVIDER_GUID = new Guid("de441ffa-fafa-4495-977f-2e9d2509746d");
        public static readonly Guid SLEEP_STUDY_PROVIDER_GUID = new Guid("30caae83-8eb3-4b59-b67e-e688f6f92e56");

        /// <summary>
        /// Matched against the event ID, cast to int, inside the trace callback to pick the enter,
        /// exit or session-switch branch.
        /// </summary>
        public static readonly int KERNEL_POWER_LOCAL_CS_ENTER_REASON_ID = 506;
        public static readonly int KERNEL_POWER_LOCAL_CS_EXIT_REASON_ID = 507;
        public static readonly int KERNEL_POWER_LOCAL_SYSTEM_SESSION_SWITCH_ID = 566;

        public static readonly int KERNEL_POWER_TELEMETRY_CS_ENTER_REASON_ID = 65263;
        public static readonly int KERNEL_POWER_TELEMETRY_CS_EXIT_REASON_ID = 65258;
        /// <summary>
        /// These state fields are static, so every instance reads and writes the same values; each
        /// constructor resets them, QueryWindows reads them, and the Update methods overwrite them.
        /// </summary>
        private static MonitorPowerStatus monitorState = MonitorPowerStatus.On;
        /// <summary>
        /// Starts as PoDc but is replaced in the constructor from PowerManager.PowerSupplyStatus
        /// before the first publish.
        /// </summary>
        private static SYSTEM_POWER_CONDITION acDcPowerSourceState = SYSTEM_POWER_CONDITION.PoDc;
        private static USER_ACTIVITY_PRESENCE globalUserPresenceState = USER_ACTIVITY_PRESENCE.PowerUserPresent;
        private static SuspendResumeState suspendResumeState = SuspendResumeState.Resume;

        /// <summary>
        /// Stays null when the predictive hibernate feature is unsupported, which is why Dispose
        /// null-checks it.
        /// </summary>
        private Microsoft.Diagnostics.Tracing.Session.TraceEventSession? _traceEventSession;
        /// <summary>
        /// Runs the blocking Source.Process loop, so trace callbacks and the CS event handlers
        /// execute on this thread rather than the constructor's.
        /// </summary>
        private Thread? _traceSessionEventHandlerThread;

        /// <summary>
        /// Holds the timestamp plus the three values that PublishCsEntryData writes under the
        /// CS_ENTRY ids.
        /// </summary>
        public class CsEnterReasonEventStoredData
        {
            public DateTime timeStampUtc;
            public int Reason;
            public long ScenarioInstanceIdV2;
            public int BootId;
        }

        /// <summary>
        /// Holds the timestamp plus the seven values that PublishCsExitData writes under the
        /// CS_EXIT ids.
        /// </summary>
        public class CsExitReasonEventStoredData
        {
            public DateTime timeStampUtc;
            public int Reason;
            public long ScenarioInstanceIdV2;
            public int BootId;
            public long DurationInUs;
            public int EnergyDrain;
            public long ScreenOffDurationInUs;
            public long SleepDurationInUs;
        }

        /// <summary>
        /// Filled field by field from the enter-reason event payload in the trace callback;
        /// PublishCsEntryData publishes only Reason, ScenarioInstanceIdV2 and BootId, the rest
        /// appear nowhere but the object itself.
        /// </summary>
        public class CsEntryReasonEventData
        {
            public DateTime timestampUtc;
            public int Reason;
            public string ReasonString;
            public bool LidOpenState;
            public bool ExternalMonitorConnectedState;
            public byte ScenarioInstanceId;
            public int BatteryRemainingCapacityOnEnter;
            public int BatteryFullChargeCapacityOnEnter;
            public long ScenarioInstanceIdV2;
            public int BootId;
        }

        /// <summary>
        /// Filled from the exit-reason event payload; PublishCsExitData publishes every numeric
        /// field under its own CS_EXIT id.
        /// </summary>
        public class CsExitReasonEventData
        {
            public DateTime timestampUtc;
            public int Reason;
            public string ReasonString;
            public long ScenarioInstanceIdV2;
            public int BootId;
            public long DurationInUs;
            public int EnergyDrain;
            public long ScreenOffDurationInUs;
            public long SleepDurationInUs;
        }

        /// <summary>
        /// Values correspond to the integer Reason in the payload; members are matched by value, so
        /// Hibernate being listed last changes nothing.
        /// IsCSEnterExitReasonTransitionToRestrictedStandby tests 55 and 56.
        /// </summary>
        public enum CSEnterExitReasons
        {
            PowerButton = 1,
            ScreenOffRequest = 11,
            IdleTimeout = 12,
            SleepHibernateShutdown = 20,
            ResumeFromHibernate = 25,
            AcDcDisplayBurstSuppressed = 28,
            InputKeyboard = 31,
            InputMouse = 32,
            ResumeModernStandby = 50,
            InputTouch = 54,
            RestrictedStandbyBatteryDrain = 55,
            RestrictedStandbyDoze = 56,
            Hibernate = 21
        }

        public enum CsEntryReasons
        {
            UserActivityWake = 60,
            ReducedSessionDisplay = 61,
            ReducedSessionSleepTimer = 62
        }

        /// <summary>
        /// Members take the implicit values 0, 1 and 2, which are the numbers published for
        /// POWER_BROADCAST_APM_SUSPEND_RESUME, so reordering them changes the stored data.
        /// </summary>
        public enum SuspendResumeState
        {
            Resume,
            Suspend,
            ResumeAutomatic,
        }

        /// <summary>
        /// One power source transition with its own time, passed as a list to
        /// PublishAcDcPowerSourceEvents.
        /// </summary>
        public class AcDcEventData
        {
            public SYSTEM_POWER_CONDITION powerSourceState;
            public DateTime timeStampUtc;
        }

        /// <summary>
        /// Static events: each constructor on a supporting system adds its handlers, the trace
        /// callback raises them on the trace thread, and Dispose removes that instance's handlers.
        /// </summary>
        public static event Action<CsEntryReasonEventData> CsEnteredEvent;
        public static event Action<CsExitReasonEventData> CsExitEvent;

        /// <summary>
        /// Makes Dispose idempotent; set at the start of the first call.
        /// </summary>
        private bool _disposed = false;

        private Microsoft.Extensions.Logging.ILogger<SurfaceMLService.Worker> logger;
        /// <summary>
        /// Same store the base class receives; PublishNewPsuTransitionsFromSshData reads earlier
        /// AC/DC points from it to skip duplicates.
        /// </summary>
        private LadybugCore.Interfaces.IStore dataStore;

        /// <summary>
        /// Order matters: metadata is registered before state is seeded, the first snapshot is
        /// published after seeding, and CS handlers are attached before the trace thread can raise
        /// events.
        /// </summary>
        public WindowsEventDataSource(LadybugCore.Interfaces.IStore store,
                                      LadybugCore.Interfaces.IStore meta_store,
                                      LadybugCore.Interfaces.IStore ram_store,
                                      Microsoft.Extensions.Logging.ILogger<SurfaceMLService.Worker> my_logger,
                                      DataClient? client = null) :
            base("WindowsEvent", WINDOWSEVENT_SOURCE_ID, store, meta_store, ram_store, client, false)
        {
            this.logger = my_logger;
            this.dataStore = store;

            List<DataItemMeta> dataItemMetas = new List<DataItemMeta>();
            // Each meta uses the same Guid for Id and DataGuid and hangs under this source's
            // descriptor, with its display name looked up through RequestData.DataIdName.
            foreach (Guid dataId in WindowsEventDataItems)
            {
                dataItemMetas.Add(new DataItemMeta()
                {
                    Id = dataId,
                    DataGuid = dataId,
                    ParentId = this.Descriptor.Id,
                    UIName = RequestData.DataIdName(dataId),
                    Enabled = true
                });
            }

            // UIName comes from nameof, so the display name is the constant's own identifier text,
            // "POWER_BROADCAST_GLOBAL_USER_PRESENCE".
            dataItemMetas.Add(new DataItemMeta()
            {
                Id = POWER_BROADCAST_GLOBAL_USER_PRESENCE,
                DataGuid = POWER_BROADCAST_GLOBAL_USER_PRESENCE,
                ParentId = this.Descriptor.Id,
                UIName = nameof(POWER_BROADCAST_GLOBAL_USER_PRESENCE),
                Enabled = true
            });

            dataItemMetas.Add(new DataItemMeta()
            {
                Id = POWER_BROADCAST_APM_SUSPEND_RESUME,
                DataGuid = POWER_BROADCAST_APM_SUSPEND_RESUME,
                ParentId = this.Descriptor.Id,
                UIName = nameof(POWER_BROADCAST_APM_SUSPEND_RESUME),
                Enabled = true
            });

            // Hands all six metas (four from the list plus the two added above) to the base class;
            // GetActiveDataItemMetas later decides which of them are queried and published.
            TryCreateDataItemMeta(dataItemMetas);

            // initialize values
            monitorState = MonitorPowerStatus.On;
            // NotPresent maps to PoDc and every other supply status maps to PoAc; for example, an
            // Adequate status seeds PoAc.
            acDcPowerSourceState = (PowerManager.PowerSupplyStatus == PowerSupplyStatus.NotPresent) ? SYSTEM_POWER_CONDITION.PoDc : SYSTEM_POWER_CONDITION.PoAc;
            globalUserPresenceState = USER_ACTIVITY_PRESENCE.PowerUserPresent;
            suspendResumeState = SuspendResumeState.Resume;

            // Removed again in Dispose; without that the static PowerManager event would keep this
            // instance reachable and publishing.
            PowerManager.RemainingChargePercentChanged += PowerManagerRemainingChargePercentChanged;

            // Publishes one record per active item right away, so the seeded defaults and current
            // PowerManager values are stored at startup.
            PublishData(QueryData());

            bool isPredictiveHibernateSupported =
                DataSourceLib.DataSources.PredictiveHibernateDataSource.IsPredictiveHibernateFeatureSupported();

            // When the feature is unsupported, no trace session, thread or CS handler is created,
            // and CS entry and exit data are never published.
            if (isPredictiveHibernateSupported)
            {
                // Subscribed before the session starts processing so the first events the callback
                // raises already have handlers.
                CsEnteredEvent += PublishCsEntryData;
                CsExitEvent += PublishCsExitData;

                _traceEventSession = new Microsoft.Diagnostics.Tracing.Session.TraceEventSession(SMLS_TRACE_LISTENER_SESSION_NAME, Microsoft.Diagnostics.Tracing.Session.TraceEventSessionOptions.Create);
                // Enables the provider and attaches the callback before Process starts, so the
                // dispatcher has a consumer from the first event.
                RegisterCSEntryEventAction(_traceEventSession);

                _traceSessionEventHandlerThread = new Thread(() =>
                {
                    try
                    {
                        // Blocks this thread, dispatching each event to the registered callback,
                        // until StopProcessing is called or the session ends.
                        _traceEventSession.Source.Process();
                    }
                    catch (Exception ex)
                    {
                        // The exception ends the thread; processing is not restarted, so CS events
                        // stop arriving until a new instance is created.
                        Trace.WriteLine($"WindowsEventDataSource: Trace session processing exception: {ex.Message}");
                    }
                });
                // A background thread does not keep the process alive at shutdown if Dispose never
                // runs.
                _traceSessionEventHandlerThread.IsBackground = true;
                _traceSessionEventHandlerThread.Start();
            }
        }

        /// <summary>
        /// Lets callers republish the full snapshot on demand, using the same path as the
        /// constructor's first publish.
        /// </summary>
        public void ForcePublishData()
        {
            PublishData(QueryData());
        }

        /// <summary>
        /// Builds one record per active data item, all stamped with the same UtcNow value so a
        /// snapshot's points line up in time.
        /// </summary>
        protected override IEnumerable<Record> QueryData()
        {
            List<Record> records = new List<Record>();
            DateTime updatedTime = DateTime.UtcNow;
            var data_metas = this.GetActiveDataItemMetas();
            foreach (DataItemMeta data_item_meta in data_metas)
            {
                records.Add(QueryWindows(data_item_meta.Id, updatedTime));
            }
            return records;
        }

        /// <summary>
        /// Maps an item id to its current integer value; unknown ids still return a DataPoint, with
        /// Val left at Int32.MaxValue, and Log is left empty.
        /// </summary>
        private DataPoint QueryWindows(Guid id, DateTime time)
        {
            int val = Int32.MaxValue;
            string log = String.Empty;

            if (id == RequestData.POWER_MANAGER_POWER_SUPPLY_STATUS)
            {
                // Enum cast to its underlying integer; PowerManager is queried live here rather
                // than cached.
                val = (int)Windows.System.Power.PowerManager.PowerSupplyStatus;
                Trace.WriteLine($"PowerSupplyStatus: {val}");
            }
            else if (id == RequestData.POWER_MANAGER_REMAINING_CHARGE_PERCENT)
            {
                val = Windows.System.Power.PowerManager.RemainingChargePercent;
                Trace.WriteLine($"RemainingChargePercent: {val}");
            }
            else if (id == RequestData.POWER_BROADCAST_MONITOR_STATUS)
            {
                // Returns the cached field, not a live query, so the value is whatever the
                // constructor or the last UpdateMonitorState call set.
                val = (int)monitorState;
                Trace.WriteLine($"monitorState: {val}");
            }
            else if (id == RequestData.POWER_BROADCAST_ACDC_POWER_SOURCE_STATUS)
            {
                val = (int)acDcPowerSourceState;
                Trace.WriteLine($"acDcPowerSourceState: {val}");
            }
            else if (id == POWER_BROADCAST_GLOBAL_USER_PRESENCE)
            {
                val = (int)globalUserPresenceState;
                Trace.WriteLine($"globalUserPresenceState: {val}");
            }
            else if (id == POWER_BROADCAST_APM_SUSPEND_RESUME)
            {
                val = (int)suspendResumeState;
                Trace.WriteLine($"suspendResumeState: {val}");
            }
            else
            {
                Trace.WriteLine($"Invalid Guid passed into WindowsEventDataSource QueryWindows called by QueryData: {id}");
            }

            return new DataPoint
            {
                Id = id,
                Val = val,
                Log = log,
                Timestamp = time,
            };
        }

        /// <summary>
        /// Static accessor to the shared monitor field, usable without an instance.
        /// </summary>
        public static MonitorPowerStatus GetMonitorPowerStatus()
        {
            return monitorState;
        }

        /// <summary>
        /// Signature matches the SystemEvents.PowerModeChanged handler type; it republishes power
        /// supply status only when that item is active.
        /// </summary>
        private void SystemEventsPowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            List<Record> records = new List<Record>();
            var power_supply_meta = GetActiveDataItemMetas().Any(m => m.Id == RequestData.POWER_MANAGER_POWER_SUPPLY_STATUS);

            if (power_supply_meta)
            {
                records.Add(QueryWindows(RequestData.POWER_MANAGER_POWER_SUPPLY_STATUS, DateTime.UtcNow));
                PublishData(records);
            }
        }
        /// <summary>
        /// Handler for PowerManager.RemainingChargePercentChanged; both arguments are ignored and
        /// the percentage is read fresh through QueryWindows.
        /// </summary>
        private void PowerManagerRemainingChargePercentChanged(object sender, object e)
        {
            List<Record> records = new List<Record>();
            var cur_charge_meta = GetActiveDataItemMetas().Any(m => m.Id == RequestData.POWER_MANAGER_REMAINING_CHARGE_PERCENT);

            if (cur_charge_meta)
            {
                records.Add(QueryWindows(RequestData.POWER_MANAGER_REMAINING_CHARGE_PERCENT, DateTime.UtcNow));
                PublishData(records);
            }
        }

        /// <summary>
        /// The shared field is updated even when the item is inactive, so GetMonitorPowerStatus
        /// reflects the latest value whether or not anything is published.
        /// </summary>
        public void UpdateMonitorState(int monitor_state)
        {
            List<Record> records = new List<Record>();
            // The int is cast straight to the enum with no range check, so any value is stored and
            // published as given.
            monitorState = (MonitorPowerStatus)monitor_state;

            var psmeta = GetActiveDataItemMetas().Any(m => m.Id == RequestData.POWER_BROADCAST_MONITOR_STATUS);
            if (psmeta)
            {
                records.Add(QueryWindows(RequestData.POWER_BROADCAST_MONITOR_STATUS, DateTime.UtcNow));
                PublishData(records);
            }
        }

        public void UpdateAcDcPowerSourceState(int powerSourceState)
        {
            List<Record> records = new List<Record>();
            // Same pattern as UpdateMonitorState: cast without range check, then publish through
            // QueryWindows if the item is active.
            acDcPowerSourceState = (SYSTEM_POWER_CONDITION)powerSourceState;

            var psmeta = GetActiveDataItemMetas().Any(m => m.Id == RequestData.POWER_BROADCAST_ACDC_POWER_SOURCE_STATUS);
            if (psmeta)
            {
                records.Add(QueryWindows(RequestData.POWER_BROADCAST_ACDC_POWER_SOURCE_STATUS, DateTime.UtcNow));
                PublishData(records);
            }
        }

        /// <summary>
        /// Asks SshInterface.TcBatteryCmd_GetPsuTransitionEvents for the cache held by the Sam
        /// target, logs each entry, then publishes the entries newer than expirationTimestampUtc.
        /// </summary>
        public void QuerySshAndPublishCachedPsuTransitions(DateTime expirationTimestampUtc)
        {
            PsuTransitionEventsRsp psuTransitionEventsRsp = new PsuTransitionEventsRsp();
            if (SshInterface.TcBatteryCmd_GetPsuTransitionEvents(SshInterface.TargetId.Sam, ref psuTransitionEventsRsp))
            {
                Trace.WriteLine("Recieved Cached PSU Transitions:");
                // Iterates up to Length() for logging, while the publishing step enumerates the
                // PsuEventCache array itself.
                for (int i = 0; i < psuTransitionEventsRsp.PsuEventCache.Length(); i++)
                {
                    Trace.WriteLine(i
                        + ": UtcTimeSec = " + psuTransitionEventsRsp.PsuEventCache.PsuEventCache[i].UtcTimeSec.ToString()
                        + ", isPsuAttached: " + ((byte)psuTransitionEventsRsp.PsuEventCache.PsuEventCache[i].IsPsuAttached).ToString()
                        );
                }

                PublishNewPsuTransitionsFromSshData(expirationTimestampUtc, psuTransitionEventsRsp);
            }
            else
            {
                // On failure nothing is published and no exception reaches the caller.
                Trace.WriteLine("WARNING: Could not get PSU transition events from firmware (expected for firmware that doesn't support the SSH command)");
            }
        }

        /// <summary>
        /// Keeps an entry only if its time is non-zero, strictly after expirationTimestampUtc, not
        /// already kept in this call and not already in the store. Example: with expiry at
        /// 10:00:00, entries at 10:05:00, 10:05:00 and 09:59:00 yield one transition.
        /// </summary>
        public void PublishNewPsuTransitionsFromSshData(DateTime expirationTimestampUtc, PsuTransitionEventsRsp psuTransitionData)
        {
            var newPsuTransitions = new List<AcDcEventData>();
            // Read once before the loop; every cache entry is compared against this same list of
            // stored AC/DC points.
            var pastPsuTransitionsFromStore = DataPointParsing.GetAllDataPoints(dataStore, RequestData.POWER_BROADCAST_ACDC_POWER_SOURCE_STATUS);
            foreach (PsuTransitionEvent psuTransitionEvent in psuTransitionData.PsuEventCache.PsuEventCache)
            {
                // Any value other than StandardBoolStatusFalse counts as attached, the same
                // mapping as PsuAttachStateToPowerConditionState.
                SYSTEM_POWER_CONDITION powerSourceState = psuTransitionEvent.IsPsuAttached != StandardBoolStatus.StandardBoolStatusFalse ? SYSTEM_POWER_CONDITION.PoAc : SYSTEM_POWER_CONDITION.PoDc;
                // UtcTimeSec is treated as seconds since the Unix epoch and converted to a UTC
                // DateTime.
                DateTime eventTimeStampUtc = DateTimeOffset.FromUnixTimeSeconds(psuTransitionEvent.UtcTimeSec).UtcDateTime;

                // A zero time marks an entry to skip; duplicates are found by exact timestamp
                // equality, so two entries in the same second with different states keep only the
                // first.
                if (psuTransitionEvent.UtcTimeSec != 0
                    && eventTimeStampUtc.CompareTo(expirationTimestampUtc) > 0
                    && !newPsuTransitions.Any(r => r.timeStampUtc.CompareTo(eventTimeStampUtc) == 0)
                    && !pastPsuTransitionsFromStore.Any(r => r.Timestamp.CompareTo(eventTimeStampUtc) == 0)
                    )
                {
                    newPsuTransitions.Add(new AcDcEventData() { powerSourceState = powerSourceState, timeStampUtc = eventTimeStampUtc, });
                }
            }

            // With no new transitions nothing is published.
            if (newPsuTransitions.Any())
            {
                // Publishes the historical transitions with their own timestamps; the shared
                // acDcPowerSourceState field is not changed here.
                PublishAcDcPowerSourceEvents(newPsuTransitions);
            }
        }

        /// <summary>
        /// Writes one AC/DC point per event with the event's own time; if the item is inactive, the
        /// whole list is dropped.
        /// </summary>
        public void PublishAcDcPowerSourceEvents(List<AcDcEventData> acDcEvents)
        {
            var psmeta = GetActiveDataItemMetas().Any(m => m.Id == RequestData.POWER_BROADCAST_ACDC_POWER_SOURCE_STATUS);
            if (psmeta)
            {
                List<Record> records = new List<Record>();
                foreach (var data in acDcEvents)
                {
                    records.Add(new DataPoint
                    {
                        Id = RequestData.POWER_BROADCAST_ACDC_POWER_SOURCE_STATUS,
                        Val = (int)data.powerSourceState,
                        Timestamp = data.timeStampUtc,
                    });
                }
                PublishData(records);
            }
        }

        /// <summary>
        /// Stores the cast state, then publishes the raw integer directly instead of going through
        /// QueryWindows, with an empty log.
        /// </summary>
        public void UpdateGlobalUserPresenceSourceState(int sourceState)
        {
            List<Record> records = new List<Record>();
            string log = String.Empty;
            globalUserPresenceState = (USER_ACTIVITY_PRESENCE)sourceState;

            var source_meta = GetActiveDataItemMetas().Any(m => m.Id == POWER_BROADCAST_GLOBAL_USER_PRESENCE);
            if (source_meta)
            {
                DataPoint data = new DataPoint
                {
                    Id = POWER_BROADCAST_GLOBAL_USER_PRESENCE,
                    Val = sourceState,
                    Timestamp = DateTime.UtcNow,
                    Log = log
                };
                records.Add(data);
                PublishData(records);
            }
        }

        /// <summary>
        /// Unlike the other Update methods, this publishes without checking the active data items
        /// and uses the caller's timestamp, not UtcNow.
        /// </summary>
        public void UpdateSuspendResumeState(SuspendResumeState state, DateTime utcTimestamp)
        {
            suspendResumeState = state;
            Trace.WriteLine("SuspendResume: " + suspendResumeState.ToString()
                + "(" + ((int)suspendResumeState).ToString() + "), " + utcTimestamp.ToString());

            var records = new List<Record>();
            var data = new DataPoint()
            {
                Id = POWER_BROADCAST_APM_SUSPEND_RESUME,
                Val = Convert.ToDouble(suspendResumeState),
                Timestamp = utcTimestamp,
            };
            records.Add(data);
            PublishData(records);
        }

        /// <summary>
        /// True for RestrictedStandbyBatteryDrain (55) and RestrictedStandbyDoze (56); every other
        /// reason, including values outside the enum, gives false.
        /// </summary>
        public static bool IsCSEnterExitReasonTransitionToRestrictedStandby(CSEnterExitReasons reason)
        {
            if (reason == CSEnterExitReasons.RestrictedStandbyBatteryDrain ||
                reason == CSEnterExitReasons.RestrictedStandbyDoze)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enables the kernel power provider on the given session and attaches a single callback
        /// that routes events by provider and ID.
        /// </summary>
        private void RegisterCSEntryEventAction(TraceEventSession traceEventSession)
        {
            Trace.WriteLine($"WindowsEventDataSource.RegisterCSEntryEventAction");

            // Verbose level with every keyword bit set asks the provider for all of its events;
            // the callback filters them afterwards.
            traceEventSession.EnableProvider(KERNEL_POWER_LOCAL_PROVIDER_GUID,
                        TraceEventLevel.Verbose,
                        ulong.MaxValue);

            // A null filter lets the callback receive every event the dynamic parser decodes,
            // which is why each branch re-checks the provider Guid and ID.
            traceEventSession.Source.Dynamic.AddCallbackForProviderEvents(null, @event =>
            {
                if (@event.ProviderGuid == KERNEL_POWER_LOCAL_PROVIDER_GUID &&
                    (int)@event.ID == KERNEL_POWER_LOCAL_CS_ENTER_REASON_ID)
                {
                    Trace.WriteLine($"WindowsEventDataSource: CsEnterReason event at {@event.TimeStamp} (Processed: {DateTime.Now})");

                    var data = new CsEntryReasonEventData();
                    try
                    {
                        // The event's TimeStamp is local time; converting it to UTC keeps it
                        // consistent with the UtcNow stamps used elsewhere.
                        data.timestampUtc = @event.TimeStamp.ToUniversalTime();
                        // These are unboxing casts, so each payload value's boxed type must match
                        // exactly; a mismatch or a missing field throws and the catch below drops
                        // the whole event.
                        data.Reason = (int)@event.PayloadByName("Reason");
                        data.ReasonString = @event.PayloadStringByName("Reason");     // this is the enum key as a string
                        data.LidOpenState = (Boolean)@event.PayloadByName("LidOpenState");
                        data.ExternalMonitorConnectedState = (Boolean)@event.PayloadByName("ExternalMonitorConnectedState");
                        data.ScenarioInstanceId = (byte)@event.PayloadByName("ScenarioInstanceId");
                        data.BatteryRemainingCapacityOnEnter = (int)@event.PayloadByName("BatteryRemainingCapacityOnEnter");
                        data.BatteryFullChargeCapacityOnEnter = (int)@event.PayloadByName("BatteryFullChargeCapacityOnEnter");
                        data.ScenarioInstanceIdV2 = (long)@event.PayloadByName("ScenarioInstanceIdV2");
                        data.BootId = (int)@event.PayloadByName("BootId");
                    }
                    catch (Exception)
                    {
                        // If Microsoft.Windows.Kernel/Power event schema doesn't match payload fields, log and skip this event
                        Trace.WriteLine($"WindowsEventDataSource: ERROR: CsEnterReason event data parsing failed. Windows version may not support all event data.");
                        // Returning here skips the invoke, so a partly parsed event is never
                        // published.
                        return;
                    }

                    // With no subscribers nothing happens; otherwise the handlers run
                    // synchronously on the trace thread.
                    CsEnteredEvent?.Invoke(data);
                }
                else if (@event.ProviderGuid == KERNEL_POWER_LOCAL_PROVIDER_GUID &&
                    (int)@event.ID == KERNEL_POWER_LOCAL_CS_EXIT_REASON_ID)
                {
                    Trace.WriteLine($"WindowsEventDataSource: CsExitReason event at {@event.TimeStamp} (Processed: {DateTime.Now})");

                    var data = new CsExitReasonEventData();

                    try
                    {
                        // Parsed with the same all-or-nothing rule as the enter event: any failing
                        // field drops the event.
                        data.timestampUtc = @event.TimeStamp.ToUniversalTime();
                        data.Reason = (int)@event.PayloadByName("Reason");
                        data.ReasonString = @event.PayloadStringByName("Reason");     // this is the enum key as a string
                        data.ScenarioInstanceIdV2 = (long)@event.PayloadByName("ScenarioInstanceIdV2");
                        data.BootId = (int)@event.PayloadByName("BootId");
                        data.DurationInUs = (long)@event.PayloadByName("DurationInUs");
                        data.EnergyDrain = (int)@event.PayloadByName("EnergyDrain");
                        data.ScreenOffDurationInUs = (long)@event.PayloadByName("ScreenOffDurationInUs");
                        data.SleepDurationInUs = (long)@event.PayloadByName("SleepDurationInUs");
                    }
                    catch (Exception)
                    {
                        // If Microsoft.Windows.Kernel/Power event schema doesn't match payload fields, log and skip this event
                        Trace.WriteLine($"WindowsEventDataSource: ERROR: CsExitReason event data parsing failed - Windows version may not support all event data");
                        return;
                    }

                    // Raises PublishCsExitData for subscribed instances, again on the trace
                    // thread.
                    CsExitEvent?.Invoke(data);
                }
                else if (@event.ProviderGuid == KERNEL_POWER_LOCAL_PROVIDER_GUID &&
                    (int)@event.ID == KERNEL_POWER_LOCAL_SYSTEM_SESSION_SWITCH_ID)
                {
                    // Session switch events are logged and not published.
                    Trace.WriteLine($"WindowsEventDataSource: SystemSessionSwitch event at {@event.TimeStamp} (Processed: {DateTime.Now})");
                }

            });
        }

        /// <summary>
        /// Publishes CS enter reason event details to event data source
        /// </summary>
        /// <param name="data"> Information about the CS enter reason event </param>
        public void PublishCsEntryData(CsEntryReasonEventData data)
        {
            // Null input is logged and ignored instead of throwing on the trace thread.
            if (data == null)
            {
                Trace.WriteLine($"PublishCsEntryData: Warning - null data, nothing to publish");
                return;
            }

            // All three records share the event's timestamp, which is how the reason, instance id
            // and boot id of one event can be matched later.
            DateTime eventTime = data.timestampUtc;
            List<Record> records = new List<Record>();

            records.Add(new DataPoint
            {
                Id = CS_ENTRY_REASON,
                Val = Convert.ToDouble(data.Reason),
                Timestamp = eventTime
            });
            // The long is stored as a double, which is exact only for magnitudes up to 2^53.
            records.Add(new DataPoint
            {
                Id = CS_ENTRY_INSTANCE_ID_V2,
                Val = Convert.ToDouble(data.ScenarioInstanceIdV2),
                Timestamp = eventTime
            });
            records.Add(new DataPoint
            {
                Id = CS_ENTRY_BOOT_ID,
                Val = Convert.ToDouble(data.BootId),
                Timestamp = eventTime
            });

            Trace.WriteLine($"PublishCsEntryData: {eventTime} (Local: {data.timestampUtc.ToLocalTime()}), reason = {data.Reason} ({data.ReasonString}), InstanceIdV2 = {data.ScenarioInstanceIdV2}, BootId = {data.BootId}");
            PublishData(records);
        }

        /// <summary>
        /// Publishes CS exit reason event details to event data source
        /// </summary>
        /// <param name="data"> Information about the CS exit reason event </param>
        public void PublishCsExitData(CsExitReasonEventData data)
        {
            // Null input is logged and ignored, as in PublishCsEntryData.
            if (data == null)
            {
                Trace.WriteLine($"PublishCsEntryData: Warning - null data, nothing to publish");
                return;
            }

            // All seven exit records share the event's timestamp so they can be grouped as one
            // exit.
            DateTime eventTime = data.timestampUtc;
            List<Record> records = new List<Record>();

            records.Add(new DataPoint
            {
                Id = CS_EXIT_REASON,
                Val = Convert.ToDouble(data.Reason),
                Timestamp = eventTime
            });

            records.Add(new DataPoint
            {
                Id = CS_EXIT_INSTANCE_ID_V2,
                Val = Convert.ToDouble(data.ScenarioInstanceIdV2),
                Timestamp = eventTime
            });
            records.Add(new DataPoint
            {
                Id = CS_EXIT_BOOT_ID,
                Val = Convert.ToDouble(data.BootId),
                Timestamp = eventTime
            });

            // Durations keep their microsecond unit; no conversion happens before storing.
            records.Add(new DataPoint
            {
                Id = CS_EXIT_DURATION_IN_US,
                Val = Convert.ToDouble(data.DurationInUs),
                Timestamp = eventTime
            });

            records.Add(new DataPoint
            {
                Id = CS_EXIT_ENERGY_DRAIN,
                Val = Convert.ToDouble(data.EnergyDrain),
                Timestamp = eventTime
            });

            records.Add(new DataPoint
            {
                Id = CS_EXIT_SCREEN_OFF_DURATION_IN_US,
                Val = Convert.ToDouble(data.ScreenOffDurationInUs),
                Timestamp = eventTime
            });
            records.Add(new DataPoint
            {
                Id = CS_EXIT_SLEEP_DURATION_IN_US,
                Val = Convert.ToDouble(data.SleepDurationInUs),
                Timestamp = eventTime
            });

            Trace.WriteLine($"PublishCsExitData: {eventTime} (Local: {data.timestampUtc.ToLocalTime()}), reason = {data.Reason} ({data.ReasonString}), InstanceIdV2 = {data.ScenarioInstanceIdV2}, BootId = {data.BootId}");
            PublishData(records);
        }

        /// <summary>
        /// Maps any status other than StandardBoolStatusFalse to PoAc and StandardBoolStatusFalse
        /// to PoDc.
        /// </summary>
        public static SYSTEM_POWER_CONDITION PsuAttachStateToPowerConditionState(StandardBoolStatus isPsuAttached)
        {
            return isPsuAttached != StandardBoolStatus.StandardBoolStatusFalse ? SYSTEM_POWER_CONDITION.PoAc : SYSTEM_POWER_CONDITION.PoDc;
        }

        /// <summary>
        /// Teardown order: detach handlers, stop the dispatcher, wait for the thread, dispose the
        /// session, then the base class; exceptions along the way are logged and do not stop later
        /// steps.
        /// </summary>
        public override void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Set before any teardown so a nested or repeated call returns at once.
            _disposed = true;

            // Detach event subscribers first
            CsEnteredEvent -= PublishCsEntryData;
            CsExitEvent -= PublishCsExitData;
            // Removing the PowerManager handler stops charge callbacks from publishing after
            // disposal.
            PowerManager.RemainingChargePercentChanged -= PowerManagerRemainingChargePercentChanged;

            try
            {
                if (_traceSessionEventHandlerThread != null)
                {
                    // Signal the trace event source to stop processing so the thread can exit.
                    // TraceEventDispatcher has StopProcessing() which unblocks Process().
                    if (_traceEventSession != null)
                    {
                        try
                        {
                            // Errors here are logged and teardown continues to the join.
                            _traceEventSession.Source?.StopProcessing();
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine($"WindowsEventDataSource.Dispose: StopProcessing error: {ex.Message}");
                        }
                    }

                    // Wait briefly for thread to exit (avoid deadlock if already on that thread)
                    try
                    {
                        if (Thread.CurrentThread != _traceSessionEventHandlerThread)
                        {
                            // Waits at most two seconds; on timeout it only logs and goes on to
                            // dispose the session while the thread may still be running.
                            if (!_traceSessionEventHandlerThread.Join(TimeSpan.FromSeconds(2)))
                            {
                                Trace.WriteLine("WindowsEventDataSource.Dispose: Trace thread did not terminate within timeout.");
                            }
                        }
                        else
                        {
                            Trace.WriteLine("WindowsEventDataSource.Dispose: Skipping join; called from trace session thread.");
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"WindowsEventDataSource.Dispose: Thread join error: {ex.Message}");
                    }
                }

                // Disposed after the stop and join attempt; runs even when no thread was created,
                // and is skipped when the session is null.
                _traceEventSession?.Dispose();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"WindowsEventDataSource.Dispose: Exception during trace session dispose: {ex.Message}");
            }

            // Reached even if trace teardown failed, because every exception above is caught and
            // logged.
            base.Dispose();
        }
    }
}
