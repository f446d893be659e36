/*
 * Turns stored predictive-hibernate records into paced telemetry events. A builder poller runs
 * TelemetryCacheBuild, which walks whole periods (24 hours by default) from the last push marker
 * up to now. It packs each period's predictions, analyses, accuracy averages, suspend/resume
 * points and CS entry and exit events into one GeneralTelemetry and enqueues it. An uploader
 * poller then drains the queue, at most 30 events per tick, through the event source, moves
 * lastTelemetryPushTime to each sent event's period end and raises TelemetryPushed. Screen status
 * changes from the data manager schedule a deferred build, with a longer wait when the monitor is
 * off.
 */
using Microsoft.Diagnostics.Telemetry.Internal;
using SurfaceMLService.Utilities;
using SurfaceTelemetry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Collections.Concurrent;
using LadybugCore.Model;
using static DataSourceLib.WindowsEventDataSource;

namespace SurfaceMLService.PredictiveHibernate
{
    /// <summary>
    /// Holds both pollers, the queue that hands built events from builder to uploader, and the push
    /// marker that both sides read and write.
    /// </summary>
    public class PredictiveHibernateTelemetryManager : IDisposable
    {
        // Task pollers and other Helpers
        private SurfaceMLService.Utilities.TimedEventProcessor telemetryCacheBuilder;
        /// <summary>
        /// Sends queued events on its own short period, up to MaxSequentialTelemetryPushEventCnt
        /// per tick, so a backlog of built events goes out in portions rather than all at once
        /// inside the build.
        /// </summary>
        private SurfaceMLService.Utilities.TimedEventProcessor telemetryCacheUploader;

        /// <summary>
        /// Raised with the current marker whenever it changes: after the reset in
        /// TelemetryCacheBuild and after an upload tick that sent at least one event.
        /// </summary>
        public event Action<DateTime> TelemetryPushed;
        
        // Telemetry holders 
        private ConcurrentQueue<Telemetry> telemetryQueue = new ConcurrentQueue<Telemetry>();
        /// <summary>
        /// Every GeneralTelemetry is written through this one instance, named by
        /// PREDICTIVE_HIBERNATE_TELEMETRY_EVENT_SOURCE_NAME.
        /// </summary>
        private SurfaceTelemetryEventSource telemEventLogger = new SurfaceTelemetryEventSource(PREDICTIVE_HIBERNATE_TELEMETRY_EVENT_SOURCE_NAME);

        /// <summary>
        /// Supplies the push marker, the data store timestamp, every record that goes into a
        /// period, and the ScreenStatusUpdated event.
        /// </summary>
        private PredictiveHibernateDataManager phData;
        private DateTime lastTelemetryPushTime = DateTime.MinValue; // telemetry before this timestamp has already been sent
        private string smlsVersion;
        /// <summary>
        /// Length of one reporting period in ms, taken from _telemetryPeriodMs; 86,400,000 (24 h)
        /// unless a caller passes another value.
        /// </summary>
        private int telemetryPeriodLength;

        // Invalid value invariants
        const float InvalidTelemetryRatioOrAccuracyFloat = -1.0f;

        // Telemetry defines
        public static string PREDICTIVE_HIBERNATE_TELEMETRY_EVENT_SOURCE_NAME = "Microsoft.Surface.SMLS.PredictiveHibernate";
        /// <summary>
        /// 24 * 60 * 60 * 1000 = 86,400,000 ms, one day; an int period can go up to 2,147,483,647
        /// ms, about 24.8 days.
        /// </summary>
        private const int TelemetryPeriodLengthMs = 24 * 60 * 60 * 1000;
        /// <summary>
        /// Default builder poll period, 3,600,000 ms (one hour); builds can also be requested
        /// sooner through the two Trigger methods.
        /// </summary>
        private const int TelemetryBuildCheckPeriodMs = 60 * 60 * 1000;
        private const int TelemetryBuildDeferredCheckWaitMs = 20 * 1000;                  // 20 sec
        /// <summary>
        /// Used by ScreenStatusUpdate when the monitor reports Off, in place of the 20-second wait.
        /// </summary>
        private const int TelemetryBuildDeferredCheckWaitMsAfterMonitorOff = 6 * 60 * 1000; // 6 min
        /// <summary>
        /// Tags every General event with the ProductAndServicePerformance keyword, the same privacy
        /// tag that EventData passes to its base.
        /// </summary>
        private static EventSourceOptions PredictiveHibernateTelemetryInfoOption_Critical = new EventSourceOptions { Keywords = (EventKeywords)Microsoft.Diagnostics.Telemetry.Internal.PartA_PrivTags.ProductAndServicePerformance };
        /// <summary>
        /// Event name used for every GeneralTelemetry write.
        /// </summary>
        private const string PREDICTIVE_HIBERNATE_TELEMETRY_GENERAL_EVENT_NAME = "General";

        // Pacing defines
        public const int TelemetryCacheUploadPeriodMs = 5*1000;
        /// <summary>
        /// Cap on events sent in one upload tick; a queue of 75 events takes three ticks, sending
        /// 30, 30 and then 15, after which the uploader is stopped.
        /// </summary>
        public const int MaxSequentialTelemetryPushEventCnt = 30;


        /// <summary>
        /// Reads the stored marker first, then creates both pollers, and subscribes to screen
        /// updates last, so ScreenStatusUpdate can only run once telemetryCacheBuilder exists.
        /// </summary>
        public PredictiveHibernateTelemetryManager(
            PredictiveHibernateDataManager _phData,
            String _smlsVersion,
            int _telemetryBuildCheckPeriodMs = TelemetryBuildCheckPeriodMs,
            int _telemetryPeriodMs = TelemetryPeriodLengthMs
            )
        {
            this.phData = _phData;
            this.smlsVersion = _smlsVersion;
            this.telemetryPeriodLength = _telemetryPeriodMs;
            // Restores the marker from earlier pushes; if this is MinValue the first build resets
            // it to now.
            lastTelemetryPushTime = phData.GetLastTelemetryPushTime();

            // Calls TelemetryCacheBuild on the given period; this is the same poller that
            // TriggerImmediateTelemetryBuild and TriggerDeferredTelemetryBuild act on.
            telemetryCacheBuilder = new SurfaceMLService.Utilities.TimedEventProcessor(TelemetryCacheBuild, "PH-telemetryCacheBuilder", false, _telemetryBuildCheckPeriodMs);
            
            // Telemetry is uploaded paced, to avoid spurious ETW logger issues
            telemetryCacheUploader = new SurfaceMLService.Utilities.TimedEventProcessor(TelemetryCacheUpload, "PH-telemetryCacheUploader", false, TelemetryCacheUploadPeriodMs);
            // Kept stopped until TelemetryCacheBuild has queued an event and calls StartTimer on
            // it.
            telemetryCacheUploader.StopTimer();

            // Each screen change leads to ScreenStatusUpdate, which schedules a deferred build.
            phData.ScreenStatusUpdated += ScreenStatusUpdate;
        }

        //***** Telemetry Cache Builder Task - Builds cache for upload from model evaluation and analysis data *****
        private void TelemetryCacheBuild()
        {
            // Builds one event covering every whole period that ended since the marker, or nothing
            // when the first period has not ended yet. With marker T, now = T+50 h and 24 h
            // periods, it builds T to T+24h and T+24h to T+48h, stops because T+72h is after now,
            // and leaves the event's periodEndTimeUtc at T+48h.
            DateTime now = DateTime.UtcNow;
            Trace.WriteLine("PH - TelemetryCacheBuildPollerCallback: " + now.ToString());

            // handle time rollback
            if ((now < lastTelemetryPushTime) || (lastTelemetryPushTime == DateTime.MinValue))
            {
                // A clock that moved behind the marker, or no stored marker at all, restarts
                // counting from now; the first period then ends a full period later, so this run
                // returns at the check below without building anything.
                lastTelemetryPushTime = now;
                Trace.WriteLine("PredictiveHibernateTelemetryManager: first default telemetry push marker needed = " + lastTelemetryPushTime.ToString());
                // Reported at once so the reset marker can be kept even though nothing has been
                // sent.
                TelemetryPushed?.Invoke(lastTelemetryPushTime); // tell PHArchiver to update the marker
            }

            // Identify the time period over which telemetry needs to be computed and reported
            DateTime periodStartTime = lastTelemetryPushTime, periodEndTime = lastTelemetryPushTime.AddMilliseconds(telemetryPeriodLength);
            
            // Returns before reading any records when not even one full period has passed since
            // the marker.
            if (periodEndTime > now)
            {
                return; // not enough data
            }

            // latest candidate for creating telemetry data point
            GeneralTelemetry genTelemetry = new GeneralTelemetry(smlsVersion, now);

            // Every period in this event shares one data store timestamp, read once from
            // GetLastDataStoreCreationTimestamp before the loop.
            DateTime earliestDsCreationTime = phData.GetLastDataStoreCreationTimestamp();

            genTelemetry.eventData.dataStoreCreationTimeUtc = earliestDsCreationTime;

            // generate the telemetry for all previous data points - all or none
            while (periodEndTime <= now)
            {
                Trace.WriteLine("PH - TelemetryCacheBuildPollerCallback: building telemetry: " + periodStartTime.ToString() + " - " + periodEndTime.ToString());

                PredictiveHibernateTelemetryManager.EvaluationPeriodTelemetryData evalPeriodData;
                // Each period reads its own slice of records from phData; nothing is carried over
                // between periods.
                this.GenerateEvaluationPeriodTelemetryWithinSpan(periodStartTime, periodEndTime, out evalPeriodData);

                genTelemetry.eventData.evaluationPeriodData.Add(evalPeriodData);
                // Overwritten on each pass, so after the loop it holds the end of the last built
                // period, which the uploader turns into the new marker.
                genTelemetry.periodEndTimeUtc = periodEndTime;

                Trace.WriteLine("PH - TelemetryCacheBuildPollerCallback: FINISHED building telemetry: " + periodStartTime.ToString() + " - " + periodEndTime.ToString());

                // setup for the next period
                periodStartTime = periodEndTime;
                // Periods are back to back: each starts exactly at the previous end, leaving no
                // gap between consecutive spans.
                periodEndTime = periodStartTime.AddMilliseconds(telemetryPeriodLength);
            }

            // All finished periods go into this single queued event, so one build yields one event
            // however many days it covers.
            telemetryQueue.Enqueue(genTelemetry);

            // Starts paced upload without an immediate tick; the first send happens on the
            // uploader's next period.
            telemetryCacheUploader?.StartTimer(immediateTrigger: false);
        }

        /// <summary>
        /// Runs on the uploader's period and sends queued events oldest first, up to the cap. The
        /// marker follows each dequeued event's periodEndTimeUtc, so after the loop it equals the
        /// end of the last event sent.
        /// </summary>
        private void TelemetryCacheUpload()
        {
            // load new cache to memory
            int eventCnt = 0;
            bool telemetryPushed = false;

            Trace.WriteLine("PH - TelemetryCacheUploadPollerCallback: " + DateTime.UtcNow.ToString());

            // upload all data, one period at a time (or until we hit max allowed)
            while ((eventCnt < MaxSequentialTelemetryPushEventCnt) &&
                telemetryQueue.TryDequeue(out Telemetry telemetry))
            {
                // The marker is taken from the event as it leaves the queue, before the event is
                // written.
                lastTelemetryPushTime = telemetry.periodEndTimeUtc;

                telemetry.SendTelemetry(telemEventLogger);
                telemetryPushed = true;
                eventCnt++;
            } 

            Trace.WriteLine("PH - TelemetryUpload: Total telemetry pushed = " + eventCnt.ToString() + "(left Over: evaluationQueue - " + telemetryQueue.Count().ToString() + ")");

            // if no more messages left to upload, stop the timer
            if( !telemetryQueue.Any() )
            {
                // An empty queue halts the uploader until the next build restarts it; with events
                // left, the next tick carries on where this one stopped.
                telemetryCacheUploader.StopTimer();
            }

            // raise an event to update the time it asks for telemetry next
            if (telemetryPushed)
            {
                Trace.WriteLine("PH - TelemetryUpload: new TelemetryPushMarker = " + lastTelemetryPushTime.ToString());
                // Raised once per tick with the last marker, not once per event.
                TelemetryPushed?.Invoke(lastTelemetryPushTime); // tell PHArchiver about updated Telemetry marker
            }
        }

        /// <summary>
        /// Fills one period record from phData's stored data between periodStartTime and
        /// periodEndTime: prediction entries with model inputs and outputs, analysis entries, two
        /// accuracy averages, suspend/resume points, and CS entry and exit events. It is public and
        /// never touches the queue or the marker, so calling it outside the build loop changes no
        /// upload state.
        /// </summary>
        public void GenerateEvaluationPeriodTelemetryWithinSpan(DateTime periodStartTime, DateTime periodEndTime, out PredictiveHibernateTelemetryManager.EvaluationPeriodTelemetryData evalPeriodData)
        {
            // retrieve data of interest
            evalPeriodData = new PredictiveHibernateTelemetryManager.EvaluationPeriodTelemetryData();

            // Each list is sorted by its own timestamp so entries are reported in time order; only
            // the model and analysis queries pass getCurrentVersionOnly: true.
            List<PredictiveHibernateModelEvaluator.ModelEvaluationEventData> mlData = phData.GetModelEvaluationEventData(periodStartTime, periodEndTime, getCurrentVersionOnly: true).OrderBy(r => r.evalTimestampUtc).ToList();
            List<PredictiveHibernateEvaluationAnalyzer.EvaluationAnalysisData> evalData = phData.GetModelEvaluationAnalysisEventData(periodStartTime, periodEndTime, getCurrentVersionOnly: true).OrderBy(r => r.analysisCreationTime).ToList();
            // Suspend/resume and CS records are requested without a version filter.
            List<DataPoint> suspendResumeStatuses = phData.GetSuspendResumeStatusesWithinSpan(periodStartTime, periodEndTime).OrderBy(r => r.Timestamp).ToList();
            List<CsEnterReasonEventStoredData> csEntryEvents = phData.GetCSEntryEventStoredData(periodStartTime, periodEndTime).OrderBy(r => r.timeStampUtc).ToList();
            List<CsExitReasonEventStoredData> csExitEvents = phData.GetCSExitEventStoredData(periodStartTime, periodEndTime).OrderBy(r => r.timeStampUtc).ToList();

            evalPeriodData.periodStartTimeUtc = periodStartTime;
            evalPeriodData.periodEndTimeUtc = periodEndTime;

            // generate model prediction data for this evaluation period
            foreach (PredictiveHibernateModelEvaluator.ModelEvaluationEventData result in mlData)
            {
                // One prediction entry per model evaluation record, copying the inputs, the output
                // label and probabilities, the CS entry that led to it and the evaluation timing.
                ModelPredictionTelemetryData predictionData = new ModelPredictionTelemetryData();
                predictionData.predictionCreationTimeUtc = result.evalTimestampUtc;

                // isOnAc and isUserActive are flattened from bit arrays to strings by
                // Utility.BitArrayToString; modelEvaluationType is stored as its int value.
                predictionData.modelEvaluationData = new ModelEvaluationTelemetryData
                {
                    screenOffEnterReason = result.modelEvalResults.input.screenOffEnterReason,
                    isPowerSourceAc = result.modelEvalResults.input.isPowerSourceAc,
                    isOnAc = Utility.BitArrayToString(result.modelEvalResults.input.isOnAc),
                    isAudioActive = result.modelEvalResults.input.isAudioActive,
                    isHibernateEnabled = result.modelEvalResults.input.isHibernateEnabled,
                    isEnergySaverActive = result.modelEvalResults.input.isEnergySaverActive,
                    hibernateTimeoutSettingInSec = result.modelEvalResults.input.hibernateTimeoutSettingInSec,
                    hibernateBudgetPercentage = result.modelEvalResults.input.hibernateBudgetPercentage,
                    entryBatteryRemainingCapacity = result.modelEvalResults.input.entryBatteryRemainingCapacity,
                    entryBatteryFullCapacity = result.modelEvalResults.input.entryBatteryFullCapacity,
                    dayOfWeek = result.modelEvalResults.input.dayOfWeek,
                    hourOfDay = result.modelEvalResults.input.hourOfDay,
                    isCommercial = result.modelEvalResults.input.isCommercial,
                    isEducation = result.modelEvalResults.input.isEducation,
                    productName = result.modelEvalResults.input.productName,
                    productLine = result.modelEvalResults.input.productLine,
                    isUserActive = Utility.BitArrayToString(result.modelEvalResults.input.isUserActive),
                    label = result.modelEvalResults.output.label,
                    probabilities = result.modelEvalResults.output.probabilities,
                    
                    // result's CS entry data
                    CsEnterReason_Reason = result.csEnterReasonData.Reason,
                    CsEnterReason_LidOpenState = result.csEnterReasonData.LidOpenState,
                    CsEnterReason_ExternalMonitorConnectedState = result.csEnterReasonData.ExternalMonitorConnectedState,
                    CsEnterReason_ScenarioInstanceIdV2 = result.csEnterReasonData.ScenarioInstanceIdV2,
                    CsEnterReason_BootId = result.csEnterReasonData.BootId,
                    CsEnterReason_TimestampUtc = result.csEnterReasonData.timestampUtc,
                    
                    modelEvaluationTime_ms = result.modelEvaluationTime_ms,
                    modelEvaluationType = (int)result.modelEvaluationType,
                    outputProcessedTimestampUtc = result.outputProcessedTimestampUtc
                };

                evalPeriodData.modelPredictionData.Add(predictionData);

                Trace.WriteLine("PredictiveHibernateTelemetryManager.GenerateEvaluationPeriodTelemetryWithinSpan(): predictionCreationTime = " + predictionData.predictionCreationTimeUtc.ToString() +
                        ", modelEvaluationData.modelEvaluationType = " + predictionData.modelEvaluationData.modelEvaluationType.ToString() +
                        ", modelEvaluationData.CsEnterReason_TimestampUtc = " + predictionData.modelEvaluationData.CsEnterReason_TimestampUtc.ToString() +
                        ", _BootId = " + predictionData.modelEvaluationData.CsEnterReason_BootId.ToString() +
                        ", _ScenarioInstanceIdV2 = " + predictionData.modelEvaluationData.CsEnterReason_ScenarioInstanceIdV2.ToString());
                
                // A prediction stamped earlier than its own CS entry is only traced as a warning;
                // the entry is still kept in the telemetry.
                if (predictionData.predictionCreationTimeUtc < predictionData.modelEvaluationData.CsEnterReason_TimestampUtc)
                {
                    Trace.WriteLine("PredictiveHibernateTelemetryManager.GenerateEvaluationPeriodTelemetryWithinSpan(): WARNING: invalid timestamps - prediction appears to have happened before CS entry");
                }
            }

            // generate model accuracy analysis data for this evaluation period
            // start with event lists, any mismatches between prediction data and accuracy data is clear anomaly which needs investigation
            foreach (PredictiveHibernateEvaluationAnalyzer.EvaluationAnalysisData result in evalData)
            {
                // Analysis entries are copied field by field with no matching against the
                // prediction list above, so the two lists can differ in length and content.
                ModelAnalysisTelemetryData analysisData = new ModelAnalysisTelemetryData();
                
                analysisData.analysisCreationTime = result.analysisCreationTime;
                analysisData.predictionCreationTime = result.predictionCreationTime;
                analysisData.predictionScenarioInstanceIdV2 = result.predictionScenarioInstanceIdV2;
                analysisData.predictionScenarioBootId = result.predictionScenarioBootId;
                analysisData.predictedLabel = result.predictedLabel;
                analysisData.predictedProbability0 = result.predictedProbability0;
                analysisData.matchedCsExitEventFound = result.matchedCsExitEventFound;
                analysisData.matchedCsExitEventReason = result.matchedCsExitEventReason;
                analysisData.actualDidHibernateOrShutdown = result.actualDidHibernateOrShutdown;
                analysisData.matchedRsEntryAndExitEventsFound = result.matchedRsEntryAndExitEventsFound;
                analysisData.matchedRsExitEventReason = result.matchedRsExitEventReason;
                analysisData.labelAccuracy = result.labelAccuracy;
                analysisData.probabilityAccuracy = result.probabilityAccuracy;
                analysisData.modelEvaluationType = (int)result.modelEvaluationType;
                analysisData.durationInUs = result.durationInUs;
                analysisData.energyDrain = result.energyDrain;
                analysisData.screenOffDurationInUs = result.screenOffDurationInUs;
                analysisData.sleepDurationInUs = result.sleepDurationInUs;


                // Debugs
                evalPeriodData.modelAnalysisData.Add(analysisData);

                Trace.WriteLine("PredictiveHibernateTelemetryManager.GenerateEvaluationPeriodTelemetryWithinSpan(): analysisCreationTime = " + analysisData.analysisCreationTime.ToString() +
                    ", predictionCreationTime = " + analysisData.predictionCreationTime.ToString() +
                    ", predictionScenarioBootId = " + analysisData.predictionScenarioBootId.ToString() +
                    ", predictionScenarioInstanceIdV2 = " + analysisData.predictionScenarioInstanceIdV2.ToString() +
                    ", matchedCsExitEventFound = " + analysisData.matchedCsExitEventFound.ToString() +
                    ", matchedCsExitEventReason = " + analysisData.matchedCsExitEventReason.ToString() +
                    ", actualDidHibernateOrShutdown = " + analysisData.actualDidHibernateOrShutdown.ToString() +
                    ", matchedRsEntryAndExitEventsFound = " + analysisData.matchedRsEntryAndExitEventsFound.ToString() +
                    ", matchedRsExitEventReason = " + analysisData.matchedRsExitEventReason.ToString() +
                    ", modelEvaluationType = " + analysisData.modelEvaluationType.ToString() +
                    ", durationInUs = " + analysisData.durationInUs.ToString() +
                    ", energyDrain = " + analysisData.energyDrain.ToString() +
                    ", screenOffDurationInUs = " + analysisData.screenOffDurationInUs.ToString() +
                    ", sleepDurationInUs = " + analysisData.sleepDurationInUs.ToString() 
                    );

                // Analysis stamped earlier than its prediction is traced as a warning but still
                // reported.
                if (analysisData.analysisCreationTime < analysisData.predictionCreationTime)
                {
                    Trace.WriteLine("PredictiveHibernateTelemetryManager.GenerateEvaluationPeriodTelemetryWithinSpan(): WARNING: invalid timestamps - prediction appears to have happened before model analysis");
                }
            }

            // compute all accuracy-related telemetry for our model related to predicting label=1 
            if (evalPeriodData.modelAnalysisData.Count > 0)
            {
                // Averages probabilityAccuracy over every analysis entry and, below, over only
                // those with a matched CS exit. With accuracies 0.9 and 0.6 (both matched) and 0.3
                // (unmatched), the first average is 0.6 and the second 0.75.
                evalPeriodData.modelAccuracyData.probabilityAccuracyAllEvents = (float)evalPeriodData.modelAnalysisData.Average(r => r.probabilityAccuracy);
                var matchedCsEvalData = evalPeriodData.modelAnalysisData.Where(r => r.matchedCsExitEventFound).ToList();
                if (matchedCsEvalData.Count > 0)
                {
                    evalPeriodData.modelAccuracyData.probabilityAccuracyOnlyMatchedCsExitEvents = (float)matchedCsEvalData.Average(r => r.probabilityAccuracy);
                }
                else
                {
                    // -1 marks an average that had no entries; the count checks also keep Average
                    // from throwing on an empty sequence.
                    evalPeriodData.modelAccuracyData.probabilityAccuracyOnlyMatchedCsExitEvents = InvalidTelemetryRatioOrAccuracyFloat;
                }
            }
            else
            {
                // No analysis entries at all, so both averages carry the -1 marker.
                evalPeriodData.modelAccuracyData.probabilityAccuracyAllEvents = InvalidTelemetryRatioOrAccuracyFloat;
                evalPeriodData.modelAccuracyData.probabilityAccuracyOnlyMatchedCsExitEvents = InvalidTelemetryRatioOrAccuracyFloat;
            }

            // suspendresume data to telemetry structure data
            evalPeriodData.suspendResumeData.AddRange(ConvertDataPointToDataEvent(suspendResumeStatuses));

            // entry and exit events
            foreach (var csEnterReasonData in csEntryEvents)
            {
                // CS entries keep only time, reason, scenario instance and boot id, held as double
                // in the telemetry type.
                CsEnterReasonEventTelemetryData csEnterReasonEventTelemetryData = new CsEnterReasonEventTelemetryData()
                {
                    timeStampUtc = csEnterReasonData.timeStampUtc,
                    reason = csEnterReasonData.Reason,
                    scenarioInstanceIdV2 = csEnterReasonData.ScenarioInstanceIdV2,
                    bootId = csEnterReasonData.BootId
                };

                evalPeriodData.csEntryData.Add(csEnterReasonEventTelemetryData);
            }

            foreach (var csExitReasonData in csExitEvents)
            {
                // CS exits add duration, energy drain, screen-off and sleep durations to the same
                // identifying fields.
                CsExitReasonEventTelemetryData csExitReasonEventTelemetryData = new CsExitReasonEventTelemetryData()
                {
                    timeStampUtc = csExitReasonData.timeStampUtc,
                    reason = csExitReasonData.Reason,
                    scenarioInstanceIdV2 = csExitReasonData.ScenarioInstanceIdV2,
                    bootId = csExitReasonData.BootId,
                    durationInUs = csExitReasonData.DurationInUs,
                    energyDrain = csExitReasonData.EnergyDrain,
                    screenOffDurationInUs = csExitReasonData.ScreenOffDurationInUs,
                    sleepDurationInUs = csExitReasonData.SleepDurationInUs
                };

                evalPeriodData.csExitData.Add(csExitReasonEventTelemetryData);
            }

            Trace.WriteLine("PH - GenerateEvaluationPeriodTelemetryWithinSpan: " + periodStartTime.ToString() + "- " + periodEndTime.ToString());
        }

        
        /// <summary>
        /// Maps each data point to a timestamp and value pair in the same order, casting Val to
        /// float; an empty input gives an empty list.
        /// </summary>
        static List<DataTelemetryEvent> ConvertDataPointToDataEvent(List<DataPoint> dataPoints)
        {
            List<DataTelemetryEvent> newEvents = new List<DataTelemetryEvent>();

            foreach (var dataPoint in dataPoints)
            {
                newEvents.Add(new DataTelemetryEvent(dataPoint.Timestamp, (float)dataPoint.Val));
            }

            return newEvents;
        }


        //***** Screen-related, optimization helpers ********

        // adjust the waiting time before telemetry build operations based on screen state
        void ScreenStatusUpdate()
        {
            // check current screen status
            Win32API.MonitorPowerStatus curStatus = DataSourceLib.WindowsEventDataSource.GetMonitorPowerStatus();
            // Handler for phData.ScreenStatusUpdated; it queries the monitor state itself rather
            // than receiving it. Only Off gets the 6-minute delay; every other status takes the
            // 20-second one.
            if (curStatus == Win32API.MonitorPowerStatus.Off)
            {
                Trace.WriteLine($"PredictiveHibernateTelemetryManager.ScreenStatusUpdate: monitor OFF - deferring analysis for {TelemetryBuildDeferredCheckWaitMsAfterMonitorOff} ms");

                // monitor is OFF - defer Analysis trigger longer
                this.TriggerDeferredTelemetryBuild(deferredTimeMs: TelemetryBuildDeferredCheckWaitMsAfterMonitorOff);
            }
            else
            {
                Trace.WriteLine($"PredictiveHibernateTelemetryManager.ScreenStatusUpdate: deferring analysis for {TelemetryBuildDeferredCheckWaitMs} ms");

                // monitor is ON - data collection will commence immediately, trigger Analysis a little sooner
                this.TriggerDeferredTelemetryBuild(deferredTimeMs: TelemetryBuildDeferredCheckWaitMs);
            }
        }

        // these functions are used by outside components to control this poller to run the telemetry build logic.
        // to decouple the Archiver from this component's working, we indirectly refer to telemetry cache builder
        public void TriggerImmediateTelemetryBuild()
        {
            // Asks the builder poller to run TelemetryCacheBuild now; does nothing if the poller
            // is null.
            telemetryCacheBuilder?.TriggerAction();
        }

        public void TriggerDeferredTelemetryBuild(int deferredTimeMs = TelemetryBuildDeferredCheckWaitMs)
        {
            // Schedules a build after deferredTimeMs, 20 s by default; ScreenStatusUpdate passes 6
            // min when the monitor is off.
            telemetryCacheBuilder?.TriggerActionAfterTime(deferredTimeMs);
        }

        public void Dispose()
        {
            telemetryCacheBuilder.Dispose();
            telemetryCacheUploader.Dispose();
        }

        //******** Telemetry classes ********

        private abstract class Telemetry
        {
            /// <summary>
            /// Base for queued events: the build run's creation time, plus periodEndTimeUtc, which
            /// the uploader copies into the marker.
            /// </summary>
            public DateTime telemetryCreationTimeUtc { get; set; }

            // end of the last period this telemetry reports
            public DateTime periodEndTimeUtc { get; set; }

            public Telemetry(DateTime _creationTime)
            {
                telemetryCreationTimeUtc = _creationTime;
            }

            /// <summary>
            /// Each subclass decides how it writes itself to the shared event source.
            /// </summary>
            public abstract void SendTelemetry(SurfaceTelemetryEventSource eventSource);
        }

        /// <summary>
        /// The only event kind built here: an EventData payload holding every period from one
        /// build.
        /// </summary>
        private sealed class GeneralTelemetry : Telemetry
        {
            public EventData eventData = null;

            public GeneralTelemetry(String _version, DateTime _creationTime) : base(_creationTime)
            {
                // Given the base's creation time, so the payload and the queued event carry the
                // same timestamp.
                eventData = new EventData(_version, telemetryCreationTimeUtc);
            }

            public override void SendTelemetry(SurfaceTelemetryEventSource eventSource)
            {
                // Writes one event named General with the ProductAndServicePerformance options;
                // the whole list of periods goes out in this single write.
                eventSource.WriteEvent(PREDICTIVE_HIBERNATE_TELEMETRY_GENERAL_EVENT_NAME, PredictiveHibernateTelemetryInfoOption_Critical, eventData);
            }

            /// <summary>
            /// Payload of the General event; the base arguments mark it optional and class it as
            /// client diagnostic data under the ProductAndServicePerformance tag.
            /// </summary>
            [EventData]
            public class EventData : SurfaceEventData
            {
                [EventField]
                public string smlsVersion { get; set; }

                [EventField]
                public DateTime telemetryCreationTimeUtc { get; set; }

                [EventField]
                public DateTime dataStoreCreationTimeUtc { get; set; }

                // telemetry data of interest
                [EventField]
                public List<EvaluationPeriodTelemetryData> evaluationPeriodData { get; set; }

                public EventData(String _version, DateTime _timeStamp) : base(
                           SurfaceTelemetryEventType.Optional,
                           PartA_PrivTags.ProductAndServicePerformance,
                           TelemetryPrivacyDataCategory.ClientDiagnosticData)
                {
                    smlsVersion = _version;
                    telemetryCreationTimeUtc = _timeStamp;
                    // Stays MinValue until TelemetryCacheBuild sets the data store timestamp.
                    dataStoreCreationTimeUtc = DateTime.MinValue;
                    // Starts empty; TelemetryCacheBuild adds one entry per finished period.
                    evaluationPeriodData = new List<EvaluationPeriodTelemetryData>();
                }
            }
        }

        /// <summary>
        /// One timestamped value, used for suspend/resume points; timeStampUtc stays MinValue
        /// unless set.
        /// </summary>
        [EventData(Name = "DataTelemetryEvent")]
        public class DataTelemetryEvent
        {
            [EventField]
            public float value { get; set; }

            [EventField]
            public DateTime timeStampUtc { get; set; } = DateTime.MinValue; //init

            // needed for JSON deserialization
            public DataTelemetryEvent() { }

            public DataTelemetryEvent(DateTime timeStamp, float value)
            {
                this.timeStampUtc = timeStamp;
                this.value = value;
            }
        }

        /// <summary>
        /// -1 in a field means the period had no analysis entries, or none with a matched CS exit,
        /// to average.
        /// </summary>
        [EventData(Name = "ModelAccuracyTelemetryData")]
        public class ModelAccuracyTelemetryData
        {
            [EventField]
            public float probabilityAccuracyAllEvents { get; set; }

            [EventField]
            public float probabilityAccuracyOnlyMatchedCsExitEvents { get; set; }
        }

        /// <summary>
        /// Pairs a prediction's creation time with its copied model evaluation data;
        /// modelEvaluationData starts as an empty object that the generator replaces.
        /// </summary>
        [EventData(Name = "ModelPredictionTelemetryData")]
        public class ModelPredictionTelemetryData
        {
            [EventField]
            public DateTime predictionCreationTimeUtc { get; set; }

            // result's model evaluation data
            [EventField]
            public ModelEvaluationTelemetryData modelEvaluationData { get; set; } = new ModelEvaluationTelemetryData();
        }

        /// <summary>
        /// Flat copy of one model evaluation: the inputs, output label and probabilities, the CS
        /// entry that triggered it and the evaluation timing.
        /// </summary>
        [EventData(Name = "ModelEvaluationTelemetryData")]
        public class ModelEvaluationTelemetryData
        {
            [EventField]
            public string screenOffEnterReason { get; set; }

            [EventField]
            public bool isPowerSourceAc { get; set; }

            [EventField]
            public string isOnAc { get; set; }

            [EventField]
            public bool isAudioActive { get; set; }

            [EventField]
            public bool isHibernateEnabled { get; set; }

            [EventField]
            public bool isEnergySaverActive { get; set; }

            [EventField]
            public long hibernateTimeoutSettingInSec { get; set; }

            [EventField]
            public long hibernateBudgetPercentage { get; set; }

            [EventField]
            public long entryBatteryRemainingCapacity { get; set; }

            [EventField]
            public long entryBatteryFullCapacity { get; set; }

            [EventField]
            public string dayOfWeek { get; set; }

            [EventField]
            public string hourOfDay { get; set; }

            [EventField]
            public bool isCommercial { get; set; }

            [EventField]
            public bool isEducation { get; set; }

            [EventField]
            public string productName { get; set; }

            [EventField]
            public string productLine { get; set; }

            [EventField]
            public string isUserActive { get; set; }

            // Model output
            [EventField]
            public float[] probabilities { get; set; } = new float[2];

            [EventField]
            public long label { get; set; }

            // result's CS entry data
            [EventField]
            public DateTime CsEnterReason_TimestampUtc { get; set; }

            [EventField]
            public int CsEnterReason_Reason { get; set; }

            [EventField]
            public bool CsEnterReason_LidOpenState { get; set; }

            [EventField]
            public bool CsEnterReason_ExternalMonitorConnectedState { get; set; }

            [EventField]
            public long CsEnterReason_ScenarioInstanceIdV2 { get; set; }

            [EventField]
            public int CsEnterReason_BootId { get; set; }

            [EventField]
            public long modelEvaluationTime_ms { get; set; }

            /// <summary>
            /// Integer value of the evaluator's modelEvaluationType enum.
            /// </summary>
            [EventField]
            public int modelEvaluationType { get; set; }

            // output tracking and validity
            [EventField]
            public DateTime outputProcessedTimestampUtc { get; set; }
        }

        /// <summary>
        /// Per-prediction analysis copied from the analyzer; probabilityAccuracy feeds the two
        /// averages in ModelAccuracyTelemetryData.
        /// </summary>
        [EventData(Name = "ModelAnalysisTelemetryData")]
        public class ModelAnalysisTelemetryData
        {
            // evaluation analysis - per prediction
            [EventField]
            public DateTime analysisCreationTime { get; set; }

            [EventField]
            public DateTime predictionCreationTime { get; set; }

            /// <summary>
            /// Identifiers, the label and the microsecond durations below are all held as double.
            /// </summary>
            [EventField]
            public double predictionScenarioInstanceIdV2 { get; set; }


            [EventField]
            public double predictionScenarioBootId { get; set; }


            [EventField]
            public double predictedLabel { get; set; }

            [EventField]
            public double predictedProbability0 { get; set; }

            [EventField]
            public bool actualDidHibernateOrShutdown { get; set; }

            [EventField]
            public bool matchedCsExitEventFound { get; set; }

            [EventField]
            public int matchedCsExitEventReason { get; set; }

            [EventField]
            public bool matchedRsEntryAndExitEventsFound { get; set; }

            [EventField]
            public int matchedRsExitEventReason { get; set; }

            [EventField]
            public double labelAccuracy { get; set; }

            [EventField]
            public double probabilityAccuracy { get; set; }

            [EventField]
            public int modelEvaluationType { get; set; }

            [EventField]
            public double durationInUs { get; set; }

            [EventField]
            public int energyDrain { get; set; }

            [EventField]
            public double screenOffDurationInUs { get; set; }

            [EventField]
            public double sleepDurationInUs { get; set; }
        }

        /// <summary>
        /// CS entry event reduced to its time, reason and identifiers, with reason and identifiers
        /// stored as double.
        /// </summary>
        [EventData(Name = "CsEnterReasonEventTelemetryData")]
        public class CsEnterReasonEventTelemetryData
        {
            [EventField]
            public DateTime timeStampUtc { get; set; }

            [EventField]
            public double reason { get; set; }

            [EventField]
            public double scenarioInstanceIdV2 { get; set; }

            [EventField]
            public double bootId { get; set; }

        }

        /// <summary>
        /// CS exit event carrying the same identifiers as an entry, plus duration, energy drain,
        /// screen-off time and sleep time.
        /// </summary>
        [EventData(Name = "CsExitReasonEventTelemetryData")]
        public class CsExitReasonEventTelemetryData
        {
            [EventField]
            public DateTime timeStampUtc { get; set; }

            [EventField]
            public double reason { get; set; }

            [EventField]
            public double scenarioInstanceIdV2 { get; set; }

            [EventField]
            public double bootId { get; set; }

            [EventField]
            public double durationInUs { get; set; }

            [EventField]
            public int energyDrain { get; set; }

            [EventField]
            public double screenOffDurationInUs { get; set; }

            [EventField]
            public double sleepDurationInUs { get; set; }
        }

        /// <summary>
        /// One reporting period; every list starts empty so the generator can call Add without null
        /// checks, and both bounds stay MinValue until set.
        /// </summary>
        [EventData (Name= "EvaluationPeriodTelemetryData")]
        public class EvaluationPeriodTelemetryData
        {
            // period info
            [EventField]
            public DateTime periodStartTimeUtc { get; set; } = DateTime.MinValue;

            [EventField]
            public DateTime periodEndTimeUtc { get; set; } = DateTime.MinValue;
            
            // stores all the prediction data produced by the model 
            [EventField]
            public List<ModelPredictionTelemetryData> modelPredictionData { get; set; } = new List<ModelPredictionTelemetryData>();

            // stores all the result data from trace through analysis
            [EventField]
            public List<ModelAnalysisTelemetryData> modelAnalysisData { get; set; } = new List<ModelAnalysisTelemetryData>();

            [EventField]
            public ModelAccuracyTelemetryData modelAccuracyData { get; set; } = new ModelAccuracyTelemetryData();

             // stores all suspendresume data 
            [EventField]
            public List<DataTelemetryEvent> suspendResumeData { get; set; } = new List<DataTelemetryEvent>();

            // stores all corresponding cs entry data
            [EventField]
            public List<CsEnterReasonEventTelemetryData> csEntryData { get; set; } = new List<CsEnterReasonEventTelemetryData>();

            // stores all corresponding cs exit data
            [EventField]
            public List<CsExitReasonEventTelemetryData> csExitData { get; set; } = new List<CsExitReasonEventTelemetryData>();
        }
    }
}
