using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using DataSourceLib;
using static DataSourceLib.WindowsEventDataSource;
using static SurfaceMLService.PredictiveHibernate.PredictiveHibernateModelEvaluator;
using static SurfaceMLService.PredictiveHibernate.PredictiveHibernateDataManager;
using SurfaceMLService.Utilities;
using static SurfaceMLService.Utilities.Win32API;

namespace SurfaceMLService.PredictiveHibernate
{
    public class PredictiveHibernateEvaluationAnalyzer : IDisposable
    {
        /// <summary>
        /// One analysis row per model evaluation. It holds the prediction, the matched CS exit (and
        /// RS exit for combined sessions), and accuracy scores.
        /// </summary>
        public class EvaluationAnalysisData
        {
            public DateTime analysisCreationTime { get; set; }
            public DateTime predictionCreationTime { get; set; }

            public int predictionScenarioInstanceIdV2 { get; set; }
            public int predictionScenarioBootId { get; set; }
            public double predictedLabel { get; set; }
            public double predictedProbability0 { get; set; }

            public ModelEvaluationType modelEvaluationType { get; set; }

            public bool matchedCsExitEventFound { get; set; }
            /// <summary>
            /// 0 when no CS exit was matched.
            /// </summary>
            public int matchedCsExitEventReason { get; set; }

            public bool actualDidHibernateOrShutdown { get; set; }

            public bool matchedRsEntryAndExitEventsFound { get; set; }
            /// <summary>
            /// Holds the debug code, not an exit reason, when matchedRsEntryAndExitEventsFound is
            /// false.
            /// </summary>
            public int matchedRsExitEventReason { get; set; }

            // outcome (only valid if matchedCsExitEventFound = true)
            public double durationInUs { get; set; }
            /// <summary>
            /// When an RS session is merged, this is a duration-weighted average rounded to an int.
            /// </summary>
            public int energyDrain { get; set; }
            public double screenOffDurationInUs { get; set; }
            public double sleepDurationInUs { get; set; }
            
            public double labelAccuracy { get; set; }
            public double probabilityAccuracy { get; set; }
        }

        DateTime lastEvaluationAnalyzedTimestampUtc;
        PredictiveHibernateDataManager phData;
        TimedEventProcessor analyzeEventProcessor;

        /// <summary>
        /// One hour between periodic analyses.
        /// </summary>
        private const int DefaultAnalyzePeriodMs = 3600000;
        /// <summary>
        /// 15 seconds of deferral after a screen change while the screen is not off.
        /// </summary>
        private const int DeferredAnalyzeWaitTimeMs = 15000;
        /// <summary>
        /// Five minutes of deferral after the monitor turns off.
        /// </summary>
        private const int DeferredAnalyzeWaitTimeMsAfterMonitorOff = 300000;

        public event Action<List<EvaluationAnalysisData>, DateTime> EvaluationsAnalyzed;

        public PredictiveHibernateEvaluationAnalyzer(PredictiveHibernateDataManager phData, int analyzePeriodMs = DefaultAnalyzePeriodMs)
        {
            // The starting watermark comes from the data manager, so evaluations analyzed in an
            // earlier run are not fetched again.
            this.phData = phData;
            // initialize timestamp to the latest time we already analyzed (this is stored in the DB, so it maintains accross runs)
            lastEvaluationAnalyzedTimestampUtc = phData.GetLastEvaluationAnalyzedTime();

            Trace.WriteLine($"PredictiveHibernateEvaluationAnalyzer: starting analyzeEventProcessor timer (set to {analyzePeriodMs} ms) at UTC={DateTime.UtcNow}");
            this.analyzeEventProcessor = new TimedEventProcessor(AnalyzeModelEvaluations, "PH-AnalyzeEventProcessor", false, analyzePeriodMs);

            // register for updates on screen status to defer analysis calculation (otherwise can delay the ML model evaluation adding noise to overall wake latency measurements)
            phData.ScreenStatusUpdated += ScreenStatusUpdate;
        }

        public void AnalyzeModelEvaluations()
        {
            // A single timestamp is the end of all three queries, so evaluations and CS entry/exit
            // rows are read over the same window.
            var currentTimeUtc = DateTime.UtcNow;
            var newAnalysesData = new List<EvaluationAnalysisData>();

            // fetch model evaluation data from last check time to now
            var dataStoreSearchStart = lastEvaluationAnalyzedTimestampUtc;
            var dataStoreSearchEnd = currentTimeUtc;

            // Ordering by evaluation time matters because the retry and watermark logic assume
            // each evalEvent is later than the one before it.
            var evalEvents = phData.GetModelEvaluationEventOutputData(dataStoreSearchStart, dataStoreSearchEnd, true).OrderBy(r => r.evalTimeStampUtc).ToList();
            var csExitEvents = phData.GetCSExitEventStoredData(dataStoreSearchStart, dataStoreSearchEnd).OrderBy(r => r.timeStampUtc).ToList();
            var csEntryEvents = phData.GetCSEntryEventStoredData(dataStoreSearchStart, dataStoreSearchEnd).OrderBy(r => r.timeStampUtc).ToList();

            Trace.WriteLine("PH - AnalyzeModelEvaluations: Starting analysis: " +
                "currentTimeUtc = " + currentTimeUtc.ToString() +
                ", dataStoreSearchStart = " + dataStoreSearchStart.ToString() +
                ", dataStoreSearchEnd = " + dataStoreSearchEnd.ToString() +
                ", (evalEvents.Count = " + evalEvents.Count.ToString() +
                ", csExitEvents.Count = " + csExitEvents.Count.ToString() +
                ", csEntryEvents.Count = " + csEntryEvents.Count.ToString() + ")"
                );

            // pre-init some variables before the loop
            EvaluationEventOutputData prevEventWaitingForMatch = null;
            WindowsEventDataSource.CsExitReasonEventStoredData prevMatchedCSExitEvent = null;
            bool prevEventWaitingForAnalysis = false;
            bool prevMatchedRSExitEventAndEntryFound = false;
            int prevMatchedRsEntryOrExitEventReasonForDebug = 0;


            // loop through candidate model eval events and look for matching corresponding Win MDT CS_Entry / CS_Exit events.  
            foreach (var evalEvent in evalEvents)
            {
                Trace.WriteLine("PH - AnalyzeModelEvaluations: Analyzing evalEvent: " +
                    "evalTimeStampUtc = " + evalEvent.evalTimeStampUtc.ToString() +
                    ", BootId = " + evalEvent.csEnterReason_bootId.ToString() +
                    ", ScenarioInstanceIdV2 = " + evalEvent.csEnterReason_scenarioInstanceIdV2.ToString()
                    );

                // if a previous evalEvent didn't have a corresponding win event found yet, try to match using the next new CS_Entry / CS_Exit rows that appeared (should have data by now)
                if (prevEventWaitingForAnalysis)
                {
                    // any write handler calls before this happen within ~30ish ms (for RS entry, there is a lot more delay computing labels, 150-1500 ms observed on some systems)
                    var analysisCreationTime = DateTime.UtcNow;
                    // A waiting evaluation gets only this one retry, when the next evalEvent
                    // arrives. It is written out with whatever CS exit match it had, or none, and
                    // never with an RS exit. If the waiting evaluation is the last one in the
                    // list, nothing is written for it in this run.
                    newAnalysesData.Add(CreateAnalysis(analysisCreationTime, prevEventWaitingForMatch, prevMatchedCSExitEvent, null, prevMatchedRsEntryOrExitEventReasonForDebug));

                    // this case falls through with a prediction that can't be fully analyzed, mark the event as analyzed and move on
                    lastEvaluationAnalyzedTimestampUtc = evalEvent.evalTimeStampUtc;

                    Trace.WriteLine("PH - AnalyzeModelEvaluations: Analysis created for previous evalEvent: " +
                        "analysisCreationTimeUtc = " + analysisCreationTime.ToString() +
                        ", evalTimeStampUtc = " + prevEventWaitingForMatch.evalTimeStampUtc.ToString() +
                        ", matchedCsExitEvent? = " + (prevMatchedCSExitEvent != null).ToString() +
                        ", matchedRsExitEvent? = " + (false).ToString() +
                        ", matchedRsEntryOrExitEventReasonForDebug = " + prevMatchedRsEntryOrExitEventReasonForDebug.ToString()
                        );
                }

                // clear the previous event pointer as we are either going to advance lastEvaluationAnalyzedTimestampUtc this loop
                // or we are going to set it to something else below.  We are evaluating the next evalEvent when reaching this point.
                prevEventWaitingForMatch = null;
                // Pending state is cleared every iteration, so at most one evaluation is held at a
                // time.
                prevMatchedCSExitEvent = null;
                prevEventWaitingForAnalysis = false;
                prevMatchedRSExitEventAndEntryFound = false;
                prevMatchedRsEntryOrExitEventReasonForDebug = 0;

                // try to find a matching CS_Exit_Reason
                WindowsEventDataSource.CsExitReasonEventStoredData matchingCSExitEvent = null;

                // filtered list of matches - may have 0 or 1 matches?
                List<WindowsEventDataSource.CsExitReasonEventStoredData> matchingCSExitEvents = csExitEvents.Where(r => r.BootId == evalEvent.csEnterReason_bootId && r.ScenarioInstanceIdV2 == evalEvent.csEnterReason_scenarioInstanceIdV2).ToList();

                // With several matches only the first is used. With none, the evaluation is held
                // for one retry.
                bool matchedCSExitEventFound = matchingCSExitEvents.Any();

                int fallthroughMatchedRsEntryOrExitEventReasonForDebug = 0;

                if (!matchedCSExitEventFound)
                {
                    prevEventWaitingForAnalysis = true;
                    prevEventWaitingForMatch = evalEvent;
                    Trace.WriteLine("PH - AnalyzeModelEvaluations: no matched CS exit event found for entry - waiting to create analysis");
                }
                else
                {
                    // NOTE: only take the first matching event (hope there is never more than 1?)
                    matchingCSExitEvent = matchingCSExitEvents.First();

                    // check if the CS session is an wake Entry to Restricted Standby, then also need to wait for/check the following RS entry / exit.
                    //    CS Entry to:     .NET Wake    - satisfied if the next wake session has entry/exit (labeling logic should hold off until next session resolved)
                    //    CS Entry to:     Restricted   - satisfied if RS exit has happened (labeling logic should hold off until RS is resolved)
                    //
                    // Will need to evaluate the prediction using the RS exit outcome for the label match
                    // Even though the prediction was at time of wake session entry, the outcome of the combined session is resolved - so use that

                    // check if CS Entry event has a matching RS session (entry and exit along with consistent durations)
                    WindowsEventDataSource.CsExitReasonEventStoredData matchedRSExitEvent = null;
                    bool shouldAlsoCheckRSEntryExit = IsCSEnterExitReasonTransitionToRestrictedStandby((CSEnterExitReasons)matchingCSExitEvent.Reason);
                    if(shouldAlsoCheckRSEntryExit)
                    {
                        // The RS session that follows a CS session is looked up on the same boot,
                        // at the CS ScenarioInstanceIdV2 plus
                        // RS_ENTRY_SCENARIOINSTANCEIDV2_INCREMENT.
                        long rsSessionScenarioInstanceIdV2 = matchingCSExitEvent.ScenarioInstanceIdV2 + RS_ENTRY_SCENARIOINSTANCEIDV2_INCREMENT;

                        List<WindowsEventDataSource.CsEnterReasonEventStoredData> matchingRSEvents = csEntryEvents.Where(r => r.BootId == evalEvent.csEnterReason_bootId && 
                                                                                                                             r.ScenarioInstanceIdV2 == rsSessionScenarioInstanceIdV2 &&
                                                                                                                             IsCSEnterExitReasonTransitionToRestrictedStandby((CSEnterExitReasons)r.Reason)).ToList();
                        List<WindowsEventDataSource.CsExitReasonEventStoredData> matchingRSExitEvents = csExitEvents.Where(r => r.BootId == evalEvent.csEnterReason_bootId && r.ScenarioInstanceIdV2 == rsSessionScenarioInstanceIdV2).ToList();

                        // A full RS match needs both an RS entry with a restricted-standby reason
                        // and an RS exit. Only the first exit is used.
                        if (matchingRSEvents.Any() && matchingRSExitEvents.Any())
                        {
                            matchedRSExitEvent = matchingRSExitEvents.First();
                            prevMatchedRSExitEventAndEntryFound = true;
                        }
                        else if (matchingRSEvents.Any() && !matchingRSExitEvents.Any())
                        {
                            WindowsEventDataSource.CsEnterReasonEventStoredData matchedRSEntryEvent = matchingRSEvents.First();
                            // The sign separates the two partial cases: negative means only an RS
                            // entry was found, positive means only an RS exit was found.
                            fallthroughMatchedRsEntryOrExitEventReasonForDebug = -1 * matchedRSEntryEvent.Reason; // negative values for entry
                            Trace.WriteLine("PH - AnalyzeModelEvaluations: WARNING: found matched RS entry event, but not RS exit event");
                        }
                        else if (!matchingRSEvents.Any() && matchingRSExitEvents.Any())
                        {
                            fallthroughMatchedRsEntryOrExitEventReasonForDebug = matchingRSExitEvents.First().Reason;
                            Trace.WriteLine("PH - AnalyzeModelEvaluations: WARNING: found matched RS exit event, but not RS entry event");
                        }
                    } // end if shouldAlsoCheckRSEntryExit 

                    // A CS exit that leads into restricted standby is not final until the RS pair
                    // is seen. The evaluation is held, along with its CS exit and debug code,
                    // until the next evalEvent.
                    if(shouldAlsoCheckRSEntryExit && !prevMatchedRSExitEventAndEntryFound)
                    {
                        // delay matching / creation of EvaluationAnalysisData row until RS entry/exit
                        prevEventWaitingForAnalysis = true;
                        prevEventWaitingForMatch = evalEvent;
                        prevMatchedCSExitEvent = matchingCSExitEvent;
                        prevMatchedRsEntryOrExitEventReasonForDebug = fallthroughMatchedRsEntryOrExitEventReasonForDebug;
                        Trace.WriteLine("PH - AnalyzeModelEvaluations: no matched RS session with both entry and exit events found - waiting to create analysis");
                    }
                    else
                    {
                        // mark this event is analyzed as we found a match
                        lastEvaluationAnalyzedTimestampUtc = evalEvent.evalTimeStampUtc;

                        var newEvaluationAnalysisTime = DateTime.UtcNow;

                        newAnalysesData.Add(CreateAnalysis(newEvaluationAnalysisTime, evalEvent, matchingCSExitEvent, matchedRSExitEvent, fallthroughMatchedRsEntryOrExitEventReasonForDebug));

                        Trace.WriteLine("PH - AnalyzeModelEvaluations: Analysis created: " +
                            "analysisCreationTimeUtc = " + newEvaluationAnalysisTime.ToString() +
                            ", evalTimeStampUtc = " + evalEvent.evalTimeStampUtc.ToString() +
                            ", matchedCsExitEvent? = " + (matchingCSExitEvent != null).ToString() +
                            ", matchedRsExitEvent? = " + (matchedRSExitEvent != null).ToString() +
                            ", matchedRsExitEvent.Reason = " + ((matchedRSExitEvent != null) ? matchedRSExitEvent.Reason.ToString() : "N/A") +
                            ", matchedRsEntryOrExitEventReasonForDebug = " + fallthroughMatchedRsEntryOrExitEventReasonForDebug.ToString()
                            );
                    }

                } // end else found matching CS exit event

            } // end foreach loop over evalEvents

            // Examine number of analyzedEvents added?
            Trace.WriteLine("PH - AnalyzeModelEvaluations: Total created = " + newAnalysesData.Count().ToString());

            // The watermark only changes when an analysis is added, so skipping an empty list
            // loses no progress.
            if (newAnalysesData.Count() > 0)
            {
                // The handler receives the watermark along with the analyses. When nothing was
                // analyzed the event is not raised, and the watermark has not moved.
                EvaluationsAnalyzed?.Invoke(newAnalysesData, lastEvaluationAnalyzedTimestampUtc);
            }
        }

        /// <summary>
        /// Builds one analysis row. A null matchedCsExitData yields a row with zeroed outcome
        /// fields. matchedRsExitData is only used when a CS exit is also given.
        /// </summary>
        public EvaluationAnalysisData CreateAnalysis(DateTime analysisCreationTime, EvaluationEventOutputData evalEventData, WindowsEventDataSource.CsExitReasonEventStoredData matchedCsExitData, WindowsEventDataSource.CsExitReasonEventStoredData matchedRsExitData, int matchedRsEntryOrExitEventReasonForDebug)
        {
            EvaluationAnalysisData thisEvalAnalysisResult = new EvaluationAnalysisData();

            thisEvalAnalysisResult.analysisCreationTime = analysisCreationTime;
            thisEvalAnalysisResult.predictionCreationTime = evalEventData.evalTimeStampUtc;

            thisEvalAnalysisResult.predictionScenarioInstanceIdV2 = evalEventData.csEnterReason_scenarioInstanceIdV2;
            thisEvalAnalysisResult.predictionScenarioBootId = evalEventData.csEnterReason_bootId;
            thisEvalAnalysisResult.predictedLabel = evalEventData.modelOutputResult.label;
            // Only the first class probability is stored, so the model output must provide at
            // least one probability.
            thisEvalAnalysisResult.predictedProbability0 = evalEventData.modelOutputResult.probabilities[0];
            thisEvalAnalysisResult.modelEvaluationType = evalEventData.modelEvaluationType;

            // add exit data
            if (matchedCsExitData != null)
            {
                thisEvalAnalysisResult.actualDidHibernateOrShutdown = DidHibernateOrShutdownFromMatchedExitReason(matchedCsExitData.Reason);

                thisEvalAnalysisResult.matchedCsExitEventFound = true;
                thisEvalAnalysisResult.matchedCsExitEventReason = matchedCsExitData.Reason;

                thisEvalAnalysisResult.durationInUs = matchedCsExitData.DurationInUs;
                thisEvalAnalysisResult.energyDrain = matchedCsExitData.EnergyDrain;
                thisEvalAnalysisResult.screenOffDurationInUs = matchedCsExitData.ScreenOffDurationInUs;
                thisEvalAnalysisResult.sleepDurationInUs = matchedCsExitData.SleepDurationInUs;


                // RS exit data is stored for any evaluation type. Durations and drain are merged,
                // and the outcome replaced, only for CsEntry evaluations.
                if(matchedRsExitData != null)
                {
                    thisEvalAnalysisResult.matchedRsEntryAndExitEventsFound = true;
                    thisEvalAnalysisResult.matchedRsExitEventReason = matchedRsExitData.Reason;

                    // use RS exit event instead if it was a CS Entry transition - since we are waiting for the RS session to end before determining the "labeling" term
                    if(evalEventData.modelEvaluationType == ModelEvaluationType.CsEntry)
                    {
                        // combine RS data with this data row
                        thisEvalAnalysisResult.durationInUs += matchedRsExitData.DurationInUs;
                        thisEvalAnalysisResult.screenOffDurationInUs += matchedRsExitData.ScreenOffDurationInUs;
                        thisEvalAnalysisResult.sleepDurationInUs += matchedRsExitData.SleepDurationInUs;

                        // to combine energy drain - compute sum of (energyDrain_i * durationDif_i) terms (Riemann sum) and divide by total durations = CS duration + RS duration
                        double combinedDurations = matchedCsExitData.DurationInUs + matchedRsExitData.DurationInUs;
                        // Energy drain is weighted by duration. For example, CS lasting 100 us
                        // with drain 10 and RS lasting 300 us with drain 2 gives (1000 + 600) /
                        // 400 = 4.
                        double combinedDrainPerDurationSum = matchedCsExitData.DurationInUs * matchedCsExitData.EnergyDrain + matchedRsExitData.DurationInUs * matchedRsExitData.EnergyDrain;
                        double combinedEnergyDrainf = combinedDrainPerDurationSum / combinedDurations;
                        // energyDrain is an int, so the weighted average is rounded to the nearest
                        // whole value.
                        thisEvalAnalysisResult.energyDrain = (int)Math.Round(combinedEnergyDrainf);
                        Trace.WriteLine("PredictiveHibernateEvaluationAnalyzer.CreateAnalysis: CS+RS combined session - using RS exit reason to determine actualDidHibernateOrShutdown");
                        // For a combined CS+RS session this overrides the CS-based outcome set
                        // above. The prediction is judged on how the RS session ended.
                        thisEvalAnalysisResult.actualDidHibernateOrShutdown = DidHibernateOrShutdownFromMatchedExitReason(matchedRsExitData.Reason);
                    }
                }
                else
                {
                    thisEvalAnalysisResult.matchedRsEntryAndExitEventsFound = false;
                    // With no complete RS pair, this field holds the debug code instead of a real
                    // exit reason. A negative value is an RS entry reason, a positive value is an
                    // RS exit reason, and 0 means nothing was found.
                    thisEvalAnalysisResult.matchedRsExitEventReason = matchedRsEntryOrExitEventReasonForDebug;
                }
            }
            else
            {
                // no exit was found, mark the actual outcome as unknown
                thisEvalAnalysisResult.actualDidHibernateOrShutdown = false;
                // Zero outcome values mark the row as having no CS exit match.
                // actualDidHibernateOrShutdown = false here does not mean the system stayed awake.
                thisEvalAnalysisResult.matchedCsExitEventFound = false;
                thisEvalAnalysisResult.matchedCsExitEventReason = 0;
                thisEvalAnalysisResult.durationInUs = 0;
                thisEvalAnalysisResult.energyDrain = 0;
                thisEvalAnalysisResult.screenOffDurationInUs = 0;
                thisEvalAnalysisResult.sleepDurationInUs = 0;
                thisEvalAnalysisResult.matchedRsEntryAndExitEventsFound = false;
                thisEvalAnalysisResult.matchedRsExitEventReason = 0;
            }

            // need to set these to accuracy values now that durations are known to compute these terms
            thisEvalAnalysisResult.labelAccuracy = 1.0 - Math.Abs((thisEvalAnalysisResult.predictedLabel - Convert.ToDouble(thisEvalAnalysisResult.actualDidHibernateOrShutdown)));
            // probabilities[0] is scored against the chance of not hibernating or shutting down,
            // so the target is 0 when the outcome happened and 1 when it did not. For example,
            // with probabilities[0] = 0.2 and actual = true, the score is 1 - |0.2 - 0| = 0.8.
            // With actual = false it would be 0.2.
            thisEvalAnalysisResult.probabilityAccuracy = 1.0 - Math.Abs((thisEvalAnalysisResult.predictedProbability0 - (1.0 - Convert.ToDouble(thisEvalAnalysisResult.actualDidHibernateOrShutdown))));

            return thisEvalAnalysisResult;
        }

        /// <summary>
        /// Only the Hibernate and SleepHibernateShutdown reasons count as a hibernate or shutdown
        /// outcome. Every other reason, including 0, returns false.
        /// </summary>
        public bool DidHibernateOrShutdownFromMatchedExitReason(int exitReason)
        {

            // a hibernate or a shutdown outcome counts here

            if(exitReason == (int)WindowsEventDataSource.CSEnterExitReasons.Hibernate ||
               exitReason == (int)WindowsEventDataSource.CSEnterExitReasons.SleepHibernateShutdown)
            {
                return true;
            }

            return false;
        }

        private void ScreenStatusUpdate()
        {
            // when screen is off - try to wait longer - since when it is on the CPU will get more active and model evaluation will be put on queue, adding overall latency (which will be degrading the feature data from future wake sessions)
            var screenStatus = GetMonitorPowerStatus();
            // Any status other than Off takes the shorter deferral.
            if (screenStatus == MonitorPowerStatus.Off)
            {
                Trace.WriteLine($"PredictiveHibernateEvaluationAnalyzer.ScreenStatusUpdate: monitor OFF - deferring analysis for {DeferredAnalyzeWaitTimeMsAfterMonitorOff} ms");
                // The analysis is pushed back after the monitor turns off, so it does not compete
                // with model evaluation.
                TriggerDeferredEvaluationAnalysis(DeferredAnalyzeWaitTimeMsAfterMonitorOff);
            }
            else
            {
                // Analysis is not critical to run as quickly as possible, can wait a few more seconds when user turns screen on, or turns it off
                Trace.WriteLine($"PredictiveHibernateEvaluationAnalyzer.ScreenStatusUpdate: deferring analysis for {DeferredAnalyzeWaitTimeMs} ms");
                TriggerDeferredEvaluationAnalysis(DeferredAnalyzeWaitTimeMs);
            }
        }

        /// <summary>
        /// Runs the analysis through the same processor as the timer, instead of calling
        /// AnalyzeModelEvaluations directly.
        /// </summary>
        public void TriggerImmediateEvaluationAnalysis()
        {
            this.analyzeEventProcessor.TriggerAction();
        }

        /// <summary>
        /// The default deferral equals the screen-on delay.
        /// </summary>
        public void TriggerDeferredEvaluationAnalysis(int deferredTimeMs = DeferredAnalyzeWaitTimeMs)
        {
            this.analyzeEventProcessor.TriggerActionAfterTime(deferredTimeMs);
        }

        public void Dispose()
        {
            // Disposes the processor, but the ScreenStatusUpdated handler stays registered on
            // phData.
            this.analyzeEventProcessor.Dispose();
        }
    }
}
