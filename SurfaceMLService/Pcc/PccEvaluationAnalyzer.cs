/*
 * Scores earlier model predictions against what actually happened by comparing each predicted
 * one-hour period with the measured share of that hour spent on battery. A timed processor runs
 * AnalyzeModelEvaluations periodically, and screen-status updates from the data manager also
 * schedule a run after a short delay. Each run reads stored evaluation outputs and all PSU
 * statuses from PccDataManager. It then builds one EvaluationAnalysisData per period that has
 * ended since the last analyzed period end. The high-water mark lastEvaluationAnalyzedTime starts
 * from the data manager's stored value and advances as periods are scored. It is raised with the
 * results through EvaluationsAnalyzed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using LadybugCore.Model;
using SurfaceMLService.Utilities;

namespace SurfaceMLService.Pcc
{
    public class PccEvaluationAnalyzer : IDisposable
    {
        //data for analysis
        DateTime lastEvaluationAnalyzedTime;

        PccDataManager pccData;
        TimedEventProcessor analyzeEventProcessor;

        /// <summary>
        /// Period passed to the timed processor when the constructor's analyzePeriodMs is not
        /// given.
        /// </summary>
        private const int DefaultAnalyzePeriodMs = 1000 * 60 * 60; //1 hours
        /// <summary>
        /// Delay used when a screen-status update schedules a run, so that a burst of updates can
        /// be handled by a later run.
        /// </summary>
        private const int DeferredAnalyzeWaitTimeMs = 15000;

        /// <summary>
        /// One scored prediction: the period a model predicted, what it predicted, the measured
        /// on-battery ratio for that period and two accuracy scores in the range 0 to 1.
        /// </summary>
        public class EvaluationAnalysisData
        {
            public DateTime analysisCreationTime { get; set; }

            public int modelHourOffset { get; set; }

            public DateTime predictionCreationTime { get; set; }
            public DateTime predictionPeriodStartTime { get; set; }
            public DateTime predictionPeriodEndTime { get; set; }
            public double predictedLabel { get; set; }
            public double predictedProbability0 { get; set; }
            public double actualIsOnBatteryRatio { get; set; }
            public double labelAccuracy { get; set; }
            public double probabilityAccuracy { get; set; }

        }

        /// <summary>
        /// Raised at the end of every run, even with an empty list, together with the high-water
        /// mark after the run so subscribers can keep it.
        /// </summary>
        public event Action<List<EvaluationAnalysisData>, DateTime> EvaluationsAnalyzed;

        /// <summary>
        /// Reads the stored high-water mark before wiring the processor, so the first run only
        /// scores periods that ended after it.
        /// </summary>
        public PccEvaluationAnalyzer(PccDataManager pccData, int analyzePeriodMs = DefaultAnalyzePeriodMs)
        {
            this.pccData = pccData;

            lastEvaluationAnalyzedTime = pccData.GetLastEvaluationAnalyzedTime();

            analyzeEventProcessor = new TimedEventProcessor(AnalyzeModelEvaluations, "PCC-AnalyzeEventProcessor", false, analyzePeriodMs);

            pccData.ScreenStatusUpdated += ScreenStatusUpdate;
        }

        /// <summary>
        /// Runs on the timed processor or when called directly; the high-water mark is the only
        /// state carried between runs.
        /// </summary>
        public void AnalyzeModelEvaluations()
        {
            var currentTime = DateTime.UtcNow;

            var analysisDataOutput = new List<EvaluationAnalysisData>();

            //get evaluation data that need to be analyzed
            var dataStoreSearchStart = lastEvaluationAnalyzedTime;
            // DateTime.MinValue means nothing was analyzed yet, so the search starts at MinValue;
            // subtracting hours from MinValue would throw ArgumentOutOfRangeException.
            if (dataStoreSearchStart != DateTime.MinValue)
            {
                // Reaches back one hour per loaded model, because an evaluation made before the
                // mark can predict periods, shifted by its modelHourOffset, that end after the
                // mark; the filter below drops periods already scored.
                dataStoreSearchStart = lastEvaluationAnalyzedTime.AddHours(-1 * pccData.models.Count());
            }

            var dataStoreSearchEnd = currentTime;

            // Sorting by timestamp makes results come out in evaluation order.
            var allOutputsWithData = pccData.GetModelEvaluationEventOutputData(dataStoreSearchStart, dataStoreSearchEnd, getCurrentVersionOnly: true);
            var orderedOutputsWithData = allOutputsWithData.OrderBy(r => r.timeStamp).ToList();

            //print debug info
            Trace.WriteLine("AnalyzePastPredictions: currentTime - " + currentTime.ToString() + ", dataStoreSearchStart - " + dataStoreSearchStart.ToString() + ", dataStoreSearchEnd - " + currentTime.ToString());

            //get psu data needed for analysis
            var allPsuData = pccData.GetAllPsuStatuses();
            var orderedPsuStatuses = allPsuData.OrderBy(r => r.Timestamp).ToList();

            //analysis each output with data
            //the periods that ended up to lastEvaluationAnalyzedTime were analysed before
            var analyzedUntil = lastEvaluationAnalyzedTime;
            // analyzedUntil is a snapshot taken before the loop, so raising
            // lastEvaluationAnalyzedTime inside the loop does not hide other periods from this
            // run; e.g. with a mark of 10:00 and an evaluation at 09:00 with offsets 0, 1 and 2,
            // the 09:00–10:00 period is skipped and 10:00–11:00 and 11:00–12:00 are scored once
            // they have ended.
            foreach (var eventOutput in orderedOutputsWithData)
            {
                var predictionStartTime = eventOutput.timeStamp;

                foreach (var modelOutputResult in eventOutput.modelOutputResults)
                {
                    // Refreshed for each result so a period that ends while the loop runs can
                    // still be scored, and the ratio is cut off at this moment.
                    currentTime = DateTime.UtcNow;
                    var predictionPeriodStartTime = predictionStartTime.AddHours(modelOutputResult.modelHourOffset);
                    var predictionPeriodEndTime = predictionPeriodStartTime.AddHours(1);

                    // Only periods that end after the old mark and have fully ended are scored;
                    // unfinished ones are picked up by a later run.
                    if (predictionPeriodEndTime > analyzedUntil &&
                        predictionPeriodEndTime <= currentTime)
                    {
                        EvaluationAnalysisData analysisData = new EvaluationAnalysisData();
                        analysisData.analysisCreationTime = currentTime;
                        analysisData.modelHourOffset = modelOutputResult.modelHourOffset;

                        try
                        {
                            analysisData.predictionCreationTime = predictionStartTime;
                            analysisData.predictionPeriodStartTime = predictionPeriodStartTime;
                            analysisData.predictionPeriodEndTime = predictionPeriodEndTime;
                            analysisData.predictedLabel = modelOutputResult.output.label;
                            // Only the first probability is kept; the accuracy below compares it
                            // with the share of the hour not spent on battery.
                            analysisData.predictedProbability0 = modelOutputResult.output.probabilities[0];

                            //analyze period data
                            analysisData.actualIsOnBatteryRatio = PccModel.IsOnBatteryTimeRatio(orderedPsuStatuses, predictionPeriodStartTime, predictionPeriodEndTime, currentTime);
                            // A label of 1 against a measured ratio of 0.25 gives 1 - 0.75 = 0.25.
                            analysisData.labelAccuracy = 1 - Math.Abs(analysisData.predictedLabel - analysisData.actualIsOnBatteryRatio);
                            // With probability 0.8 and ratio 0.25, the expected value is 1 - 0.25
                            // = 0.75, so the score is 1 - 0.05 = 0.95.
                            analysisData.probabilityAccuracy = 1 - Math.Abs(analysisData.predictedProbability0 - (1 - analysisData.actualIsOnBatteryRatio));

                            analysisDataOutput.Add(analysisData);
                            // The mark only moves forward and only after a result was added, so a
                            // period whose analysis threw is not counted as analyzed by itself.
                            if (predictionPeriodEndTime > lastEvaluationAnalyzedTime)
                            {
                                lastEvaluationAnalyzedTime = predictionPeriodEndTime;
                            }
                            Trace.WriteLine("AnalyzePastPredictions: Analysis Created - modelIdx = " + modelOutputResult.modelHourOffset.ToString() + ", periodStart = " + predictionPeriodStartTime.ToString() + ", periodEnd = " + predictionPeriodEndTime.ToString());
                        }
                        catch (Exception ex)
                        {
                            // A failing result is logged and skipped; the loop goes on with the
                            // remaining results.
                            Trace.WriteLine(ex);
                            Trace.WriteLine("AnalyzePastPredictions: ERROR - Could not construct analysis");
                        }
                    }

                }


            }

            Trace.WriteLine("AnalyzePastPredictions: Total created = " + analysisDataOutput.Count().ToString());

            // Passes the advanced mark; the field already holds it, so the next run in this
            // instance starts from it.
            EvaluationsAnalyzed?.Invoke(analysisDataOutput, lastEvaluationAnalyzedTime);
        }

        /// <summary>
        /// Unlike the evaluator, no enabled flag is checked here; every screen update schedules a
        /// run.
        /// </summary>
        private void ScreenStatusUpdate()
        {
            TriggerDeferredEvaluationAnalysis(DeferredAnalyzeWaitTimeMs);
        }

        public void TriggerImmediateEvaluationAnalysis()
        {
            analyzeEventProcessor.TriggerAction();
        }

        /// <summary>
        /// Asks the processor to run the analysis after deferredTimeMs; how repeated requests
        /// combine is left to TimedEventProcessor.
        /// </summary>
        public void TriggerDeferredEvaluationAnalysis(int deferredTimeMs = DeferredAnalyzeWaitTimeMs)
        {
            analyzeEventProcessor.TriggerActionAfterTime(deferredTimeMs);
        }

        /// <summary>
        /// Stops the processor; the screen-status subscription made in the constructor stays in
        /// place.
        /// </summary>
        public void Dispose()
        {
            analyzeEventProcessor.Dispose();
        }

    }
}
