/*
 * Turns stored power, screen, battery-protection and model-evaluation history into periodic PCC
 * telemetry events and writes them through an event source. A timed builder checks whether one or
 * more full reporting periods have passed since the push marker. If so, it gathers each period
 * through GeneratePccEvalAndExtendedTelemetryWithinSpan into one general and one extended
 * telemetry object and queues both. A second timed processor runs only while the queue has items:
 * it sends them in batches, moves the push marker to the end of the last period sent and raises
 * TelemetryPushed. Screen status updates from the data manager schedule a deferred build, and
 * callers can also request an immediate or a deferred one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Linq;
using LadybugCore.Model;
using SurfaceMLService.Devices;
using SurfaceMLService.Utilities;
using SurfaceTelemetry;

namespace SurfaceMLService.Pcc
{
    /// <summary>
    /// The push marker held by the data manager at construction decides where the first reported
    /// period starts.
    /// </summary>
    public class PccTelemetryManager : IDisposable
    {
        /// <summary>
        /// Read when each instance creates telemEventLogger, so it only affects managers
        /// constructed after a change.
        /// </summary>
        public static string PCC_TELEMETRY_EVENT_SOURCE_NAME = "Microsoft.Surface.SMLS.Pcc";
        /// <summary>
        /// Runs TelemetryCacheBuild on its own period and also when TriggerImmediateTelemetryBuild
        /// or TriggerDeferredTelemetryBuild asks it to.
        /// </summary>
        TimedEventProcessor telemetryCacheBuilder = null;
        /// <summary>
        /// Runs TelemetryCacheUpload every TelemetryCacheUploadPeriodMs, but only between
        /// TelemetryCacheBuild queuing items and TelemetryCacheUpload finding the queue empty.
        /// </summary>
        TimedEventProcessor telemetryCacheUploader = null;
        const string PCC_TELEMETRY_GENERAL_EVENT_NAME = "PccTelemetryGeneral";
        const string PCC_TELEMETRY_EXTENDED_EVENT_NAME = "PccTelemetryExtended";

        /// <summary>
        /// Shared by both event kinds; each SendTelemetry passes this keyword mask unchanged to
        /// WriteEvent.
        /// </summary>
        private static EventSourceOptions pccTelemetryInfoOption_Critical = new EventSourceOptions
        {                      
            Keywords = (EventKeywords)0x0000800000000000,
        };

        private PccDataManager pccData = null;
        /// <summary>
        /// Copied into the payload of every general and extended event.
        /// </summary>
        private string smlsVersion = "";
        private SurfaceTelemetryEventSource telemEventLogger = new SurfaceTelemetryEventSource(PCC_TELEMETRY_EVENT_SOURCE_NAME);

        /// <summary>
        /// Filled by TelemetryCacheBuild and drained by TelemetryCacheUpload, which run from two
        /// separate timed processors.
        /// </summary>
        private ConcurrentQueue<Telemetry> telemetryQueue = new ConcurrentQueue<Telemetry>();

        /// <summary>
        /// Length of one reported period in milliseconds; with the default of 86,400,000 each
        /// period spans 24 hours.
        /// </summary>
        int telemetryPeriodLength = 0;
        /// <summary>
        /// Push marker, the start of the next period to report. It is loaded from the data manager
        /// and reset to the current time when unset or in the future. TelemetryCacheUpload moves it
        /// forward to the periodEndTimeUtc of each item it sends.
        /// </summary>
        DateTime lastTelemetryPushTime = DateTime.MinValue;
        /// <summary>
        /// Raised with the new push marker when the builder resets it and after an upload that sent
        /// at least one item.
        /// </summary>
        public event Action<DateTime> TelemetryPushed;

        /// <summary>
        /// When true, TelemetryCacheBuild skips the firmware query and reports pccIsEnabled and
        /// pccIsPaused as false.
        /// </summary>
        public bool ignoreFirmwareDataGather;

        /// <summary>
        /// Together with MaxSequentialTelemetryPushEventCnt this caps sending at 30 items per 5
        /// second tick; anything left waits for the next tick.
        /// </summary>
        public const int TelemetryCacheUploadPeriodMs = 5000;
        public const int MaxSequentialTelemetryPushEventCnt = 30;
        /// <summary>
        /// Written as probabilityAccuracy for a model with no analysis events in the period.
        /// </summary>
        const float InvalidTelemetryRatioOrAccuracyFloat = -1.0f;
        /// <summary>
        /// 1000 * 60 * 60 * 24 = 86,400,000 ms, one day per reported period by default.
        /// </summary>
        const int TelemetryPeriodLengthMs = (1000 * 60 * 60 * 24);
        /// <summary>
        /// 3,600,000 ms: by default the builder checks once an hour whether a full period has
        /// passed.
        /// </summary>
        const int TelemetryBuildCheckPeriodMs = (1000 * 60 * 60);
        /// <summary>
        /// 20,000 ms: the delay used for builds requested by screen status updates.
        /// </summary>
        const int TelemetryBuildDeferredCheckWaitMs = (1000 * 20);

        /// <summary>
        /// _telemetryBuildCheckPeriodMs sets how often TelemetryCacheBuild is polled;
        /// _telemetryPeriodMs sets the length of each reported period.
        /// </summary>
        public PccTelemetryManager(PccDataManager _pccData, string _smlsVersion, int _telemetryBuildCheckPeriodMs = TelemetryBuildCheckPeriodMs, int _telemetryPeriodMs = TelemetryPeriodLengthMs)
        {
            pccData = _pccData;
            smlsVersion = _smlsVersion;
            telemetryPeriodLength = _telemetryPeriodMs;

            // Restored before the processors exist, so the first build continues from the last
            // period that was pushed.
            lastTelemetryPushTime = pccData.GetLastTelemetryPushTime();

            telemetryCacheBuilder = new TimedEventProcessor(TelemetryCacheBuild, "PCC-telemetryCacheBuilder", false, _telemetryBuildCheckPeriodMs);
            telemetryCacheUploader = new TimedEventProcessor(TelemetryCacheUpload, "PCC-telemetryCacheUploader", false, TelemetryCacheUploadPeriodMs);
            // Stopped right after creation; TelemetryCacheBuild starts it once it has queued
            // telemetry.
            telemetryCacheUploader.StopTimer();
            // Each screen status update defers a build by TelemetryBuildDeferredCheckWaitMs
            // instead of building at once.
            pccData.ScreenStatusUpdated += ScreenStatusUpdate;
        }

        /// <summary>
        /// Base of the queued items. TelemetryCacheUpload copies periodEndTimeUtc into the push
        /// marker when it sends an item, so this end time decides where the next build starts.
        /// </summary>
        private abstract class Telemetry
        {
            public DateTime telemetryCreationTimeUtc { get; set; }

            // end of the last period this telemetry reports
            public DateTime periodEndTimeUtc { get; set; }

            public Telemetry(DateTime _creationTime)
            {
                telemetryCreationTimeUtc = _creationTime;
            }

            /// <summary>
            /// Writes the item as one event through the given source.
            /// </summary>
            public abstract void SendTelemetry(SurfaceTelemetryEventSource eventSource);
        }

        /// <summary>
        /// Summary event: the firmware PCC flags plus one PccEvaluationPeriodData for each period
        /// covered by the build.
        /// </summary>
        sealed class GeneralTelemetry : Telemetry
        {
            public EventData eventData;

            public GeneralTelemetry(string _version, DateTime _creationTime) : base(_creationTime)
            {
                eventData = new EventData(_version, telemetryCreationTimeUtc);
            }

            public override void SendTelemetry(SurfaceTelemetryEventSource eventSource)
            {
                eventSource.WriteEvent(PCC_TELEMETRY_GENERAL_EVENT_NAME, pccTelemetryInfoOption_Critical, eventData);
            }

            [EventData]
            public class EventData : SurfaceEventData
            {
                [EventField()] public string smlsVersion { get; set; }
                [EventField()] public DateTime telemetryCreationTimeUtc { get; set; }
                [EventField()] public DateTime dataStoreCreationTimeUtc { get; set; }
                [EventField()] public bool pccIsEnabled { get; set; }
                [EventField()] public bool pccIsPaused { get; set; }
                [EventField()] public List<PccEvaluationPeriodData> pccEvaluationPeriodData { get; set; }

                public EventData(string _version, DateTime _timeStamp) : base(SurfaceTelemetryEventType.Optional, Microsoft.Diagnostics.Telemetry.Internal.PartA_PrivTags.ProductAndServicePerformance, TelemetryPrivacyDataCategory.ClientDiagnosticData)
                {
                    smlsVersion = _version;
                    telemetryCreationTimeUtc = _timeStamp;
                    dataStoreCreationTimeUtc = DateTime.MinValue;
                    // These true defaults are always overwritten by TelemetryCacheBuild. It writes
                    // the firmware values, or false when the query is skipped or fails.
                    pccIsEnabled = true;
                    pccIsPaused = true;
                    pccEvaluationPeriodData = new List<PccEvaluationPeriodData>();
                }
            }
        }

        /// <summary>
        /// Detailed event: one ExtendedPccTelemetryPeriodData per covered period, holding raw
        /// status series and model inputs and outputs.
        /// </summary>
        sealed class ExtendedTelemetry : Telemetry
        {
            public EventData eventData;

            public ExtendedTelemetry(string _version, DateTime _creationTime) : base(_creationTime)
            {
                eventData = new EventData(_version, telemetryCreationTimeUtc);
            }

            public override void SendTelemetry(SurfaceTelemetryEventSource eventSource)
            {
                eventSource.WriteEvent(PCC_TELEMETRY_EXTENDED_EVENT_NAME, pccTelemetryInfoOption_Critical, eventData);
            }

            [EventData]
            public class EventData : SurfaceEventData
            {
                [EventField()] public DateTime telemetryCreationTimeUtc { get; set; }
                [EventField()] public string smlsVersion { get; set; }
                [EventField()] public DateTime dataStoreCreationTimeUtc { get; set; }
                [EventField()] public List<ExtendedPccTelemetryPeriodData> extendedTelemetryPeriodData { get; set; }

                public EventData(string _version, DateTime _timeStamp) : base(SurfaceTelemetryEventType.Optional, Microsoft.Diagnostics.Telemetry.Internal.PartA_PrivTags.ProductAndServicePerformance, TelemetryPrivacyDataCategory.ClientDiagnosticData)
                {
                    smlsVersion = _version;
                    telemetryCreationTimeUtc = _timeStamp;
                    dataStoreCreationTimeUtc = DateTime.MinValue;
                    extendedTelemetryPeriodData = new List<ExtendedPccTelemetryPeriodData>();
                }
            }
        }

        /// <summary>
        /// The minute totals start at zero and are added up over protection-status regions in
        /// GeneratePccEvalAndExtendedTelemetryWithinSpan.
        /// </summary>
        [EventData(Name = "PccEvaluationPeriodData")]
        public class PccEvaluationPeriodData
        {
            [EventField()] public List<ModelAccuracyData> modelAccuracyData { get; set; }
            [EventField()] public DateTime periodStartTimeUtc { get; set; }
            [EventField()] public DateTime periodEndTimeUtc { get; set; }
            /// <summary>
            /// Assigned the same list instance as the extended record's protectionStatusEvents for
            /// that period.
            /// </summary>
            [EventField()] public List<DataEvent> protectionStatusEvents { get; set; }
            /// <summary>
            /// Minutes engaged, weighted by the share of each engaged region not spent on battery.
            /// </summary>
            [EventField()] public float pccEngagedAndOnAcTime_minutes { get; set; }
            [EventField()] public float pccEngagedTime_minutes { get; set; }
            /// <summary>
            /// Minutes disengaged, weighted by the share of each disengaged region spent on
            /// battery.
            /// </summary>
            [EventField()] public float pccDisengagedAndOnDcTime_minutes { get; set; }
            [EventField()] public float pccDisengagedTime_minutes { get; set; }
            public PccEvaluationPeriodData()
            {
                modelAccuracyData = new List<ModelAccuracyData>();
                periodStartTimeUtc = DateTime.MinValue;
                periodEndTimeUtc = DateTime.MinValue;
                protectionStatusEvents = new List<DataEvent>();
            }
        }

        /// <summary>
        /// Status, state-of-charge and estimated-transition series are all converted to this
        /// timestamp and value pair, with the value narrowed to float.
        /// </summary>
        [EventData(Name = "DataEvent")]
        public class DataEvent
        {
            [EventField()] public DateTime timeStampUtc { get; set; } = DateTime.MinValue;
            [EventField()] public float value { get; set; }

            public DataEvent()
            {
            }

            public DataEvent(DateTime timeStamp, float value)
            {
                this.timeStampUtc = timeStamp;
                this.value = value;
            }
        }

        /// <summary>
        /// The _Hours fields count analysis events, one per matching event, split by actual and
        /// predicted label.
        /// </summary>
        [EventData(Name = "ModelAccuracyData")]
        public class ModelAccuracyData
        {
            /// <summary>
            /// Equals the modelHourOffset of one entry in pccData.models.
            /// </summary>
            [EventField()] public int modelHourOffset { get; set; }
            [EventField()] public float probabilityAccuracy { get; set; }
            [EventField()] public int actualDcPredictedAcLabel_Hours { get; set; }
            [EventField()] public int actualDcPredictedDcLabel_Hours { get; set; }
            [EventField()] public int actualAcPredictedAcLabel_Hours { get; set; }
            [EventField()] public int actualAcPredictedDcLabel_Hours { get; set; }
        }

        /// <summary>
        /// Each status list starts with an added event at periodStartTimeUtc carrying the value at
        /// the start, followed by the recorded changes within the span.
        /// </summary>
        [EventData(Name = "ExtendedPccTelemetryPeriodData")]
        public class ExtendedPccTelemetryPeriodData
        {
            [EventField()] public DateTime periodStartTimeUtc { get; set; } = DateTime.MinValue;
            [EventField()] public DateTime periodEndTimeUtc { get; set; } = DateTime.MinValue;
            [EventField()] public List<ModelPredictionData> modelPredictionData { get; set; } = new List<ModelPredictionData>();
            [EventField()] public List<ModelAnalysisData> modelAnalysisData { get; set; } = new List<ModelAnalysisData>();
            [EventField()] public List<DataEvent> acDcStatusEvents { get; set; } = new List<DataEvent>();
            [EventField()] public List<DataEvent> screenStatusEvents { get; set; } = new List<DataEvent>();
            [EventField()] public List<DataEvent> protectionStatusEvents { get; set; } = new List<DataEvent>();
            [EventField()] public List<DataEvent> batteryRsocEvents { get; set; } = new List<DataEvent>();
            [EventField()] public List<DataEvent> estimatedPccTransitionEvents { get; set; } = new List<DataEvent>();
        }

        /// <summary>
        /// predictionValueSentToFW is the firmware prediction stored with exactly this timestamp,
        /// or PccUtility.PredictionSendInvalidValue when there is none.
        /// </summary>
        [EventData(Name = "ModelPredictionData")]
        public class ModelPredictionData
        {
            [EventField()] public DateTime predictionCreationTimeUtc { get; set; }
            [EventField()] public List<ModelEvaluationData> modelEvaluationData { get; set; } = new List<ModelEvaluationData>();
            [EventField()] public int predictionValueSentToFW { get; set; }
        }

        /// <summary>
        /// A field-for-field copy of one model's input features and output for one evaluation run.
        /// </summary>
        [EventData(Name = "ModelEvaluationData")]
        public class ModelEvaluationData
        {
            [EventField()] public int modelHourOffset { get; set; }
            [EventField()] public float isOnBattery_tprev { get; set; }
            [EventField()] public float isOnBattery_t23 { get; set; }
            [EventField()] public float isOnBattery_t24 { get; set; }
            [EventField()] public float isOnBattery_yt1 { get; set; }
            [EventField()] public float isOnBattery_yt24 { get; set; }
            [EventField()] public float isOnBattery_p1t0 { get; set; }
            [EventField()] public float isOnBattery_p1t24 { get; set; }
            [EventField()] public float isOnBattery_p2t0 { get; set; }
            [EventField()] public float isOnBattery_p2t24 { get; set; }

            [EventField()] public float isScreenOff_tprev { get; set; }
            [EventField()] public float isScreenOff_t23 { get; set; }
            [EventField()] public float isScreenOff_t24 { get; set; }
            [EventField()] public float isScreenOff_p1t0 { get; set; }
            [EventField()] public float isScreenOff_p2t0 { get; set; }

            [EventField()] public string deviceTimezone { get; set; }
            [EventField()] public string dayOfWeek { get; set; }
            [EventField()] public string hourOfDay { get; set; }

            [EventField()] public long label { get; set; }
            /// <summary>
            /// probabilities0 and probabilities1 hold the first two entries of the output
            /// probabilities array.
            /// </summary>
            [EventField()] public float probabilities0 { get; set; }
            [EventField()] public float probabilities1 { get; set; }
        }

        /// <summary>
        /// A copy of one analysis event from the data manager.
        /// </summary>
        [EventData(Name = "ModelAnalysisData")]
        public class ModelAnalysisData
        {
            [EventField()] public DateTime predictionCreationTime { get; set; }
            [EventField()] public int modelHourOffset { get; set; }
            [EventField()] public double predictedLabel { get; set; }
            [EventField()] public double predictedProbability0 { get; set; }
            [EventField()] public double actualIsOnBatteryRatio { get; set; }
            [EventField()] public double labelAccuracy { get; set; }
            [EventField()] public double probabilityAccuracy { get; set; }
        }

        /// <summary>
        /// Builds both per-period records for the span from periodStartTime to periodEndTime, using
        /// only pccData. Each status value at the start time seeds its series, so the state at the
        /// start is known even if nothing changes later. Every span query is sorted by timestamp
        /// before use.
        /// </summary>
        public void GeneratePccEvalAndExtendedTelemetryWithinSpan(DateTime periodStartTime, DateTime periodEndTime, out PccEvaluationPeriodData pccEvalPeriodData, out ExtendedPccTelemetryPeriodData extendedPccTelemetryPeriodData)
        {
            pccEvalPeriodData = new PccEvaluationPeriodData();
            extendedPccTelemetryPeriodData = new ExtendedPccTelemetryPeriodData();

            double psuStatusAtStart = pccData.GetPsuStatusAtTimeStamp(periodStartTime);
            double screenStatusAtStart = pccData.GetScreenStatusAtTimeStamp(periodStartTime);
            double batProtectionStatusAtStart = pccData.GetBatProtectionStatusAtTimeStamp(periodStartTime, 0d);
            double batRsocAtStart = pccData.GetBatRsocAtTimeStamp(periodStartTime, 0d);
            // The last firmware prediction at or before the start; it seeds the estimated
            // transition series.
            DataPoint pccPredictionAtStart = pccData.GetPccFwPredictionPriorOrEqualToTime(periodStartTime);

            var psuStatusWithinSpan = pccData.GetPsuStatusesWithinSpan(periodStartTime, periodEndTime).OrderBy(r => r.Timestamp).ToList();
            var screenStatusWithinSpan = pccData.GetScreenStatusesWithinSpan(periodStartTime, periodEndTime).OrderBy(r => r.Timestamp).ToList();
            var batProtectionStatusWithinSpan = pccData.GetBatProtectionStatusDataWithinSpan(periodStartTime, periodEndTime).OrderBy(r => r.Timestamp).ToList();
            var batRsocStatusWithinSpan = pccData.GetBatRsocDataWithinSpan(periodStartTime, periodEndTime).OrderBy(r => r.Timestamp).ToList();
            var evalEventsWithinSpan = pccData.GetModelEvaluationEventData(periodStartTime, periodEndTime, true).OrderBy(r => r.timeStamp).ToList();
            var analysisEventsWithinSpan = pccData.GetModelEvaluationAnalysisEventData(periodStartTime, periodEndTime, true).OrderBy(r => r.analysisCreationTime).ToList();
            var pccFwPredictionsSentWithinSpan = pccData.GetPccFwPredictionsSentDataWithinSpan(periodStartTime, periodEndTime).OrderBy(r => r.Timestamp).ToList();

            //add events to extendedData
            extendedPccTelemetryPeriodData.periodStartTimeUtc = periodStartTime;
            extendedPccTelemetryPeriodData.periodEndTimeUtc = periodEndTime;

            // Seed event, so the series shows the state at the start even when nothing changed
            // within the span.
            extendedPccTelemetryPeriodData.acDcStatusEvents.Add(new DataEvent()
            {
                timeStampUtc = periodStartTime,
                value = (float)psuStatusAtStart
            });
            extendedPccTelemetryPeriodData.acDcStatusEvents.AddRange(ConvertDataPointToDataEvent(psuStatusWithinSpan));

            extendedPccTelemetryPeriodData.protectionStatusEvents.Add(new DataEvent()
            {
                timeStampUtc = periodStartTime,
                value = (float)batProtectionStatusAtStart
            });
            extendedPccTelemetryPeriodData.protectionStatusEvents.AddRange(ConvertDataPointToDataEvent(batProtectionStatusWithinSpan));

            extendedPccTelemetryPeriodData.batteryRsocEvents.Add(new DataEvent()
            {
                timeStampUtc = periodStartTime,
                value = (float)batRsocAtStart
            });
            extendedPccTelemetryPeriodData.batteryRsocEvents.AddRange(ConvertDataPointToDataEvent(batRsocStatusWithinSpan));

            extendedPccTelemetryPeriodData.screenStatusEvents.Add(new DataEvent()
            {
                timeStampUtc = periodStartTime,
                value = (float)screenStatusAtStart
            });
            extendedPccTelemetryPeriodData.screenStatusEvents.AddRange(ConvertDataPointToDataEvent(screenStatusWithinSpan));

            //add evaluation data
            foreach (var evalEvent in evalEventsWithinSpan)
            {
                ModelPredictionData modelPredictionData = new ModelPredictionData();
                modelPredictionData.predictionCreationTimeUtc = evalEvent.timeStamp;

                // Matching uses exact timestamp equality; if several predictions share the
                // timestamp, the earliest in the sorted list wins.
                var relatedPccFwPredictionsSent = pccFwPredictionsSentWithinSpan.Where(r => r.Timestamp == evalEvent.timeStamp).ToList();
                if (relatedPccFwPredictionsSent.Any())
                {
                    modelPredictionData.predictionValueSentToFW = (int)relatedPccFwPredictionsSent.First().Val;
                }
                else
                {
                    modelPredictionData.predictionValueSentToFW = PccUtility.PredictionSendInvalidValue;
                }

                foreach (var modelEvalResultItem in evalEvent.modelEvalResults)
                {
                    ModelEvaluationData modelData = new ModelEvaluationData();
                    modelData.modelHourOffset = modelEvalResultItem.modelHourOffset;
                    modelData.isOnBattery_p2t24 = modelEvalResultItem.input.isOnBattery_p2t24;
                    modelData.isOnBattery_p2t0 = modelEvalResultItem.input.isOnBattery_p2t0;
                    modelData.isOnBattery_p1t0 = modelEvalResultItem.input.isOnBattery_p1t0;
                    modelData.isOnBattery_p1t24 = modelEvalResultItem.input.isOnBattery_p1t24;
                    modelData.isOnBattery_t23 = modelEvalResultItem.input.isOnBattery_t23;
                    modelData.isOnBattery_t24 = modelEvalResultItem.input.isOnBattery_t24;
                    modelData.isOnBattery_tprev = modelEvalResultItem.input.isOnBattery_tprev;
                    modelData.isOnBattery_yt24 = modelEvalResultItem.input.isOnBattery_yt24;
                    modelData.isOnBattery_yt1 = modelEvalResultItem.input.isOnBattery_yt1;
                    modelData.isScreenOff_p2t0 = modelEvalResultItem.input.isScreenOff_p2t0;
                    modelData.isScreenOff_p1t0 = modelEvalResultItem.input.isScreenOff_p1t0;
                    modelData.isScreenOff_t23 = modelEvalResultItem.input.isScreenOff_t23;
                    modelData.isScreenOff_t24 = modelEvalResultItem.input.isScreenOff_t24;
                    modelData.isScreenOff_tprev = modelEvalResultItem.input.isScreenOff_tprev;
                    modelData.deviceTimezone = modelEvalResultItem.input.deviceTimezone;
                    modelData.hourOfDay = modelEvalResultItem.input.hourOfDay;
                    modelData.dayOfWeek = modelEvalResultItem.input.dayOfWeek;

                    modelData.label = modelEvalResultItem.output.label;
                    // Requires at least two output probabilities, because indexes 0 and 1 are read
                    // directly.
                    modelData.probabilities0 = modelEvalResultItem.output.probabilities[0];
                    modelData.probabilities1 = modelEvalResultItem.output.probabilities[1];
                    modelPredictionData.modelEvaluationData.Add(modelData);
                }
                extendedPccTelemetryPeriodData.modelPredictionData.Add(modelPredictionData);
            }

            //add analysis data
            foreach (var analysisEvent in analysisEventsWithinSpan)
            {
                ModelAnalysisData modelData = new ModelAnalysisData
                {
                    predictedLabel = analysisEvent.predictedLabel,
                    predictionCreationTime = analysisEvent.predictionCreationTime,
                    actualIsOnBatteryRatio = analysisEvent.actualIsOnBatteryRatio,
                    labelAccuracy = analysisEvent.labelAccuracy,
                    modelHourOffset = analysisEvent.modelHourOffset,
                    predictedProbability0 = analysisEvent.predictedProbability0,
                    probabilityAccuracy = analysisEvent.probabilityAccuracy
                };
                extendedPccTelemetryPeriodData.modelAnalysisData.Add(modelData);
            }

            //generate predicted pcc events from evaluation data
            var estimatedPccTransitionEvents = PccUtility.GenerateEstimatedPccTransitionEventsFromPredictions(pccFwPredictionsSentWithinSpan, pccPredictionAtStart, periodStartTime, periodEndTime);
            // Replaces the empty default list with the converted estimated transitions.
            extendedPccTelemetryPeriodData.estimatedPccTransitionEvents = ConvertDataPointToDataEvent(estimatedPccTransitionEvents);

            //populate pccEvalData
            pccEvalPeriodData.periodStartTimeUtc = periodStartTime;
            pccEvalPeriodData.periodEndTimeUtc = periodEndTime;
            // The list is shared, not copied, so both records report the same protection events
            // for the period.
            pccEvalPeriodData.protectionStatusEvents = extendedPccTelemetryPeriodData.protectionStatusEvents;
            // evaluate ac/dc and time pcc engaged
            var pccDataRegions = PccUtility.BuildPccStatusRegionsFromProtectionStatusWithinSpan(batProtectionStatusWithinSpan, pccEvalPeriodData.periodStartTimeUtc, pccEvalPeriodData.periodEndTimeUtc, batProtectionStatusAtStart);
            foreach (var pccDataRegion in pccDataRegions)
            {
                // Share of the region spent on battery, from the PSU changes within the span; the
                // PSU status at the period start is passed cast to a power condition.
                var onBatRatio = PccModel.IsOnBatteryTimeRatio(psuStatusWithinSpan, pccDataRegion.start, pccDataRegion.end, pccDataRegion.end, (Win32API.SYSTEM_POWER_CONDITION)(int)psuStatusAtStart);
                TimeSpan period = pccDataRegion.end - pccDataRegion.start;
                if ((int)pccDataRegion.val == 1)
                {
                    // Example: a 60 minute engaged region with an on-battery ratio of 0.25 adds 45
                    // minutes here and 60 to pccEngagedTime_minutes.
                    pccEvalPeriodData.pccEngagedAndOnAcTime_minutes += (float)((1 - onBatRatio) * period).TotalMinutes;
                    pccEvalPeriodData.pccEngagedTime_minutes += (float)(period).TotalMinutes;
                }
                else
                {
                    // Example: a 120 minute disengaged region with an on-battery ratio of 0.5 adds
                    // 60 minutes here and 120 to pccDisengagedTime_minutes.
                    pccEvalPeriodData.pccDisengagedAndOnDcTime_minutes += (float)((onBatRatio) * period).TotalMinutes;
                    pccEvalPeriodData.pccDisengagedTime_minutes += (float)(period).TotalMinutes;
                }
            }
            //add model accuracy and count results
            foreach (var model in pccData.models)
            {
                // One entry per model in pccData.models, even when the model has no analysis
                // events in the span.
                ModelAccuracyData modelData = new ModelAccuracyData();
                modelData.modelHourOffset = model.modelHourOffset;
                var accuracyData = analysisEventsWithinSpan.Where(r => (r.modelHourOffset == model.modelHourOffset)).ToList();
                foreach (var data in accuracyData)
                {
                    // The actual label is 1 (on battery) when the ratio is at least 0.5. So 0.5
                    // counts as DC and 0.49 as AC.
                    var fullDataAnalysisLabel = (data.actualIsOnBatteryRatio >= 0.5 ? 1 : 0);
                    if (fullDataAnalysisLabel == 1)
                    {
                        // A predictedLabel that is neither exactly 1 nor exactly 0 is counted in
                        // no bucket.
                        if (data.predictedLabel == 1d)
                            modelData.actualDcPredictedDcLabel_Hours++;
                        else if (data.predictedLabel == 0d)
                            modelData.actualDcPredictedAcLabel_Hours++;
                    }
                    else if (fullDataAnalysisLabel == 0)
                    {
                        if (data.predictedLabel == 1d)
                            modelData.actualAcPredictedDcLabel_Hours++;
                        else if (data.predictedLabel == 0d)
                            modelData.actualAcPredictedAcLabel_Hours++;
                    }
                }
                // populate accuracy
                if (accuracyData.Count > 0)
                    modelData.probabilityAccuracy = (float)accuracyData.Average(r => r.probabilityAccuracy);
                else
                    modelData.probabilityAccuracy = InvalidTelemetryRatioOrAccuracyFloat;
                pccEvalPeriodData.modelAccuracyData.Add(modelData);
            }
            Trace.WriteLine("GeneratePccEvalAndExtendedTelemetryWithinSpan: " + periodStartTime.ToString() + "- " + periodEndTime.ToString());
        }

        /// <summary>
        /// Keeps the input order and narrows each Val to float.
        /// </summary>
        static List<DataEvent> ConvertDataPointToDataEvent(List<DataPoint> dataPoints)
        {
            List<DataEvent> convertedList = new List<DataEvent>();
            foreach (var itm in dataPoints)
            {
                convertedList.Add(new DataEvent(itm.Timestamp, (float)itm.Val));
            }
            return convertedList;
        }

        /// <summary>
        /// Asks the firmware for PCC state through SshInterface. Both outputs start false and stay
        /// false if the command fails. Enabled needs featureEnabled and featureSupported both
        /// nonzero; paused means pauseTimeoutTimeUtcSec is above zero.
        /// </summary>
        void GetPccTelemetryDataFromFirmware(out bool pccIsEnabled, out bool pccIsPaused)
        {
            pccIsEnabled = false;
            pccIsPaused = false;

            SshInterface.TcBatteryData_PccExtInfo pccExtInfo = new SshInterface.TcBatteryData_PccExtInfo();
            if (SshInterface.TcBatteryCmd_GetPccExtInfo(SshInterface.TargetId.Sam, ref pccExtInfo))
            {
                if (Convert.ToBoolean(pccExtInfo.featureEnabled) && Convert.ToBoolean(pccExtInfo.featureSupported))
                    pccIsEnabled = true;
                if (pccExtInfo.pauseTimeoutTimeUtcSec > 0)
                    pccIsPaused = true;
            }
            else
            {
                Trace.WriteLine("ERROR: TcBatteryCmd_GetPccExtInfo() Failed!");
            }
        }

        /// <summary>
        /// Does nothing until at least one full period has passed since the push marker. After
        /// that, one call covers every complete period up to now with a single pair of telemetry
        /// objects. The push marker is not moved here; it moves only when TelemetryCacheUpload
        /// sends the items.
        /// </summary>
        private void TelemetryCacheBuild()
        {
            DateTime currTimeUtc = DateTime.UtcNow;
            Trace.WriteLine("TelemetryCacheBuildPollerCallback: " + currTimeUtc.ToString());

            //guard against issue where last push time outside of expected range
            if ((currTimeUtc < lastTelemetryPushTime || lastTelemetryPushTime == DateTime.MinValue))
            {
                lastTelemetryPushTime = currTimeUtc;
                Trace.WriteLine("first default telemetry push marker needed = " + lastTelemetryPushTime.ToString());
                TelemetryPushed?.Invoke(lastTelemetryPushTime);
            }

            DateTime startTime = lastTelemetryPushTime;
            DateTime endTime = startTime.AddMilliseconds(telemetryPeriodLength);

            // With 24 hour periods and a marker at 08:00, a check at 07:59 the next day builds
            // nothing; a check at 08:00 builds one period.
            if(endTime <= currTimeUtc)
            {
                //build telemetry objs
                GeneralTelemetry generalTelemetry = new GeneralTelemetry(smlsVersion, currTimeUtc);
                ExtendedTelemetry extendedTelemetry = new ExtendedTelemetry(smlsVersion, currTimeUtc);

                var dataStoreCreationTime = pccData.GetLastDataStoreCreationTimestamp();
                generalTelemetry.eventData.dataStoreCreationTimeUtc = dataStoreCreationTime;
                extendedTelemetry.eventData.dataStoreCreationTimeUtc = dataStoreCreationTime;

                bool pccIsEnabled = false;
                bool pccIsPaused = false;
                // The firmware is queried once per build, not once per period, so the flags
                // reflect the state at build time.
                if (!ignoreFirmwareDataGather)
                {
                    GetPccTelemetryDataFromFirmware(out pccIsEnabled, out pccIsPaused);
                }
                generalTelemetry.eventData.pccIsEnabled = pccIsEnabled;
                generalTelemetry.eventData.pccIsPaused = pccIsPaused;

                // Example: marker at day 1 00:00, 24 hour periods, now day 3 10:00. The loop
                // builds day 1 to day 2 and day 2 to day 3, then stops because day 4 is after now.
                while (endTime <= currTimeUtc)
                {
                    PccEvaluationPeriodData pccEvalPeriodData;
                    ExtendedPccTelemetryPeriodData extendedPccTelemetryPeriodData;
                    GeneratePccEvalAndExtendedTelemetryWithinSpan(startTime, endTime, out pccEvalPeriodData, out extendedPccTelemetryPeriodData);
                    generalTelemetry.eventData.pccEvaluationPeriodData.Add(pccEvalPeriodData);
                    extendedTelemetry.eventData.extendedTelemetryPeriodData.Add(extendedPccTelemetryPeriodData);
                    // After the loop, both objects carry the end of the last complete period; in
                    // the example above that is day 3 00:00.
                    generalTelemetry.periodEndTimeUtc = endTime;
                    extendedTelemetry.periodEndTimeUtc = endTime;

                    Trace.WriteLine("TelemetryCacheBuildPollerCallback: built telemetry: " + startTime.ToString() + "- " + endTime.ToString());

                    // Periods are back to back: each starts exactly where the previous one ended.
                    startTime = endTime;
                    endTime = startTime.AddMilliseconds(telemetryPeriodLength);
                }

                //enqueue objs
                telemetryQueue.Enqueue(generalTelemetry);
                telemetryQueue.Enqueue(extendedTelemetry);

                //turn on telemetry push
                telemetryCacheUploader?.StartTimer(true);
            }
        }

        /// <summary>
        /// Sends up to MaxSequentialTelemetryPushEventCnt queued items per tick. The push marker
        /// takes the period end of each item sent, so it ends at the last one. Both items from one
        /// build share the same end, so sending either leaves the same marker.
        /// </summary>
        private void TelemetryCacheUpload()
        {
            int cnt = 0;
            bool telemetryPushMarkerNeeded = false;
            Trace.WriteLine("TelemetryCacheUploadPollerCallback: " + DateTime.UtcNow.ToString());
            // The count is checked before TryDequeue, so reaching the cap never dequeues an item
            // that would then go unsent.
            while (cnt < MaxSequentialTelemetryPushEventCnt && (telemetryQueue.TryDequeue(out Telemetry telemetryItm) == true))
            {
                lastTelemetryPushTime = telemetryItm.periodEndTimeUtc;
                telemetryItm.SendTelemetry(telemEventLogger);
                telemetryPushMarkerNeeded = true;
                cnt++;
            }
            Trace.WriteLine("TelemetryUpload: Total telemetry pushed = " + cnt.ToString() + "(left Over: evaluationQueue - " + this.telemetryQueue.Count().ToString() + ")");

            // If items remain, the timer keeps running and the next tick sends the next batch.
            if (!this.telemetryQueue.Any())
            {
                // turn OFF telemetry upload as no more telemetry in queue
                this.telemetryCacheUploader.StopTimer();
            }

            //handle analytics tracking
            if (telemetryPushMarkerNeeded == true)
            {
                Trace.WriteLine("TelemetryUpload: new TelemetryPushMarker = " + lastTelemetryPushTime.ToString());
                TelemetryPushed?.Invoke(lastTelemetryPushTime);
            }
        }

        /// <summary>
        /// Handler for the data manager's ScreenStatusUpdated event.
        /// </summary>
        private void ScreenStatusUpdate()
        {
            TriggerDeferredTelemetryBuild();
        }

        /// <summary>
        /// Runs the build check now; it builds nothing unless a full period has passed.
        /// </summary>
        public void TriggerImmediateTelemetryBuild()
        {
            telemetryCacheBuilder?.TriggerAction();
        }

        /// <summary>
        /// Schedules the build check after deferredTimeMs, which defaults to 20 seconds.
        /// </summary>
        public void TriggerDeferredTelemetryBuild(int deferredTimeMs = TelemetryBuildDeferredCheckWaitMs)
        {
            telemetryCacheBuilder?.TriggerActionAfterTime(deferredTimeMs);
        }

        /// <summary>
        /// Disposes both timed processors.
        /// </summary>
        public void Dispose()
        {
            telemetryCacheBuilder.Dispose();
            telemetryCacheUploader.Dispose();
        }

    }

}
