/*
 * Runs every loaded PccModel at the same moment and reports their predictions. A timed processor
 * calls EvaluateModels on a period once Enable(true) starts it, and PSU or screen status updates
 * from PccDataManager schedule an extra run after a short delay. The same shared flag gates both
 * triggers, so nothing is scheduled while evaluation is disabled. Each run reads and sorts the PSU
 * and screen histories once, evaluates each model on them and raises ModelsEvaluated with the
 * evaluation time and the results that succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using LadybugCore.Model;
using SurfaceMLService.Utilities;

namespace SurfaceMLService.Pcc
{
    public class PccModelEvaluator : IDisposable
    {
        //data for model evaluation
        bool evaluationEnabled = false;
        PccDataManager pccData;
        TimedEventProcessor evaluationEventProcessor;

        /// <summary>
        /// Period used by the timed processor when evalPeriodMs is not given.
        /// </summary>
        private const int DefaultModelEvaluationPeriodMs = 1000 * 60 * 30; //30 minutes
        /// <summary>
        /// Delay used when a status update schedules a run, so a burst of updates can be handled by
        /// one later run.
        /// </summary>
        private const int DeferredEvaluationWaitTimeMs = 10000;

        /// <summary>
        /// Carries the shared evaluation time and the successful results; the list may be shorter
        /// than the model count if some models failed.
        /// </summary>
        public event Action<DateTime, List<PccModel.ModelEvaluationResult>> ModelsEvaluated;

        /// <summary>
        /// The processor is created here, but evaluation stays disabled until Enable(true) is
        /// called.
        /// </summary>
        public PccModelEvaluator(PccDataManager pccData, int evalPeriodMs = DefaultModelEvaluationPeriodMs)
        {
            this.pccData = pccData;

            evaluationEventProcessor = new TimedEventProcessor(EvaluateModels, "PCC-EvaluationEventProcessor", false, evalPeriodMs);

            // Both PSU and screen updates lead to a deferred run, because both histories feed the
            // model inputs.
            pccData.PsuStatusUpdated += PsuStatusUpdate;
            pccData.ScreenStatusUpdated += ScreenStatusUpdate;
        }

        /// <summary>
        /// Runs on the timed processor or when called directly.
        /// </summary>
        public void EvaluateModels()
        {
            List<PccModel.ModelEvaluationResult> modelOutputResults = new List<PccModel.ModelEvaluationResult>();

            // With no models loaded the run returns early and ModelsEvaluated is not raised.
            if (!pccData.models.Any())
            {
                Trace.WriteLine("WARNING: EvaluateModels(): Skipping model evaluation! - No models loaded");
                return;
            }

            // Time is taken in UTC once, so every model's windows, day and hour come from the same
            // moment.
            var evaluationTime = DateTime.UtcNow;
            Trace.WriteLine("EvaluateModels: " + evaluationTime.ToString("HH:mm:ss.fffff"));

            // Histories are sorted once by Timestamp and the same lists are shared by all models,
            // as the ratio helpers expect ordered data.
            var allAcDcStatusData = pccData.GetAllPsuStatuses();
            var orderedAcDcStatusData = allAcDcStatusData.OrderBy(r => r.Timestamp).ToList();

            var allScreenStatusData = pccData.GetAllScreenStatuses();
            var orderedScreenStatusData = allScreenStatusData.OrderBy(r => r.Timestamp).ToList();

            // Models are evaluated one after another in the data manager's order.
            foreach (var model in pccData.models)
            {
                Trace.WriteLine("ModelOutput: " + model.modelHourOffset.ToString());
                // The local time zone is passed for the time-zone feature, while the time itself
                // stays in UTC.
                var evalResult = model.EvaluateModel(evaluationTime, TimeZoneInfo.Local, orderedAcDcStatusData, orderedScreenStatusData);

                // A null result means the model run failed; it is logged and left out of the
                // reported list.
                if (evalResult != null)
                {
                    modelOutputResults.Add(evalResult);

                    Trace.WriteLine("Inputs: isOnBattery_tprev: " + evalResult.input.isOnBattery_tprev.ToString() +
                                                          ", isOnBattery_t23: " + evalResult.input.isOnBattery_t23.ToString() +
                                                          ", isOnBattery_t24: " + evalResult.input.isOnBattery_t24.ToString() +
                                                          ", isOnBattery_yt1: " + evalResult.input.isOnBattery_yt1.ToString() +
                                                          ", isOnBattery_yt24: " + evalResult.input.isOnBattery_yt24.ToString() +
                                                          ", isOnBattery_p1t0: " + evalResult.input.isOnBattery_p1t0.ToString() +
                                                          ", isOnBattery_p1t24: " + evalResult.input.isOnBattery_p1t24.ToString() +
                                                          ", isOnBattery_p2t0: " + evalResult.input.isOnBattery_p2t0.ToString() +
                                                          ", isOnBattery_p2t24: " + evalResult.input.isOnBattery_p2t24.ToString() +
                                                          ", isScreenOff_tprev: " + evalResult.input.isScreenOff_tprev.ToString() +
                                                          ", isScreenOff_t23: " + evalResult.input.isScreenOff_t23.ToString() +
                                                          ", isScreenOff_t24: " + evalResult.input.isScreenOff_t24.ToString() +
                                                          ", isScreenOff_p1t0: " + evalResult.input.isScreenOff_p1t0.ToString() +
                                                          ", isScreenOff_p2t0: " + evalResult.input.isScreenOff_p2t0.ToString() +
                                                          ", deviceTimezone: " + evalResult.input.deviceTimezone +
                                                          ", dayOfWeek: " + evalResult.input.dayOfWeek +
                                                          ", hourOfDay: " + evalResult.input.hourOfDay);
                    Trace.WriteLine("Outputs: label: " + evalResult.output.label.ToString() +
                                              ", Probability onPsu: " + evalResult.output.probabilities[0].ToString() +
                                              ", Probability onBattery: " + evalResult.output.probabilities[1].ToString());
                }
                else
                {
                    Trace.WriteLine("ERROR: Model evaluation failed");
                }
            }

            // Raised even when every model failed, with an empty list.
            ModelsEvaluated?.Invoke(evaluationTime, modelOutputResults);
        }

        /// <summary>
        /// Sets the flag that gates both trigger methods and starts or stops the periodic timer.
        /// </summary>
        public void Enable(bool enable)
        {
            if (enable)
            {
                evaluationEnabled = true;
                evaluationEventProcessor.StartTimer(true);
            }
            else
            {
                evaluationEnabled = false;
                evaluationEventProcessor.StopTimer();
            }
        }

        /// <summary>
        /// A PSU status change goes through the gated deferred trigger, so it is ignored while
        /// evaluation is disabled.
        /// </summary>
        private void PsuStatusUpdate()
        {
            TriggerDeferredModelEvaluation(DeferredEvaluationWaitTimeMs);
        }

        private void ScreenStatusUpdate()
        {
            TriggerDeferredModelEvaluation(DeferredEvaluationWaitTimeMs);
        }

        /// <summary>
        /// Does nothing while evaluation is disabled.
        /// </summary>
        public void TriggerImmediateModelEvaluation()
        {
            if (evaluationEnabled)
            {
                evaluationEventProcessor.TriggerAction();
            }
        }

        /// <summary>
        /// Does nothing while disabled; otherwise asks the processor to run EvaluateModels after
        /// deferredTimeMs.
        /// </summary>
        public void TriggerDeferredModelEvaluation(int deferredTimeMs = DeferredEvaluationWaitTimeMs)
        {
            if (evaluationEnabled)
            {
                evaluationEventProcessor.TriggerActionAfterTime(deferredTimeMs);
            }
        }

        /// <summary>
        /// Stops the processor; the subscriptions to the data manager made in the constructor stay
        /// in place.
        /// </summary>
        public void Dispose()
        {
            evaluationEventProcessor.Dispose();
        }
    }
}
