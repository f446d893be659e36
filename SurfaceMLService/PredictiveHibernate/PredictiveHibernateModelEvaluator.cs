using DataSourceLib;
using DataSourceLib.DataSources;
using System;
using System.Diagnostics;
using System.Linq;
using SurfaceMLService.Utilities;

namespace SurfaceMLService.PredictiveHibernate
{
    /// <summary>
    /// The constructor subscribes to the static CsEnteredEvent. Dispose must be called to
    /// unsubscribe, otherwise the static event keeps this instance reachable and keeps invoking it.
    /// </summary>
    public class PredictiveHibernateModelEvaluator : IDisposable
    {
        public enum ModelEvaluationType
        {
            Unknown,
            CsEntry,
            RsEntry
        }

        //Within-process event that is generated after the model output has been complete and users want to use this output 
        public event Action<ModelEvaluationEventData> ModelsEvaluated;

        //This is the data that is available as part of evalutaing the model
        public class ModelEvaluationEventData
        {
            public DateTime evalTimestampUtc = DateTime.MinValue;
            public DateTime outputProcessedTimestampUtc = DateTime.MinValue;
            public long modelEvaluationTime_ms = 0;
            public ModelEvaluationType modelEvaluationType = ModelEvaluationType.Unknown;
            public DataSourceLib.WindowsEventDataSource.CsEntryReasonEventData csEnterReasonData = new DataSourceLib.WindowsEventDataSource.CsEntryReasonEventData();            
            public PredictiveHibernateModel.ModelEvaluationResult modelEvalResults = new PredictiveHibernateModel.ModelEvaluationResult();

        }


        /// <summary>
        /// Starts false, so CS entry events are ignored until Enable(true) is called.
        /// </summary>
        private bool evaluationEnabled = false;
        private  PredictiveHibernateDataManager predictiveHibernateData;

        private string Input_ProductName = null;
        private string Input_ProductLine = null;

        public PredictiveHibernateModelEvaluator(PredictiveHibernateDataManager _predictiveHibernateData)
        {
            predictiveHibernateData = _predictiveHibernateData;
         
            //Subscribe to the CS enter event - it is best-effort whether we are able to capture the reset before or after core workload preemption
            //This event captures the reason of the CS entry
            DataSourceLib.WindowsEventDataSource.CsEnteredEvent += TriggerImmediateModelEvaluation;
           
            // Product name and line are read once here and reused for every model input.
            Input_ProductName = SystemSettings.GetProductName();
            Input_ProductLine = SystemSettings.GetProductLine();
        }

        // This function performs explicit evaluation based on inputs from data collection
        public void EvaluateModel(DataSourceLib.WindowsEventDataSource.CsEntryReasonEventData csEnterReasonEventData)
        {
            // On null input the method returns without evaluating and without raising
            // ModelsEvaluated.
            if(csEnterReasonEventData == null)
            {
                Trace.WriteLine($"PredictiveHibernateModelEvaluator.EvaluateModel: ERROR at UTC={DateTime.UtcNow}: null csEnterReasonEventData");
                return;

            }

            // The UTC value becomes the evaluation timestamp. The local value feeds the
            // day-of-week and hour-of-day inputs.
            DateTime modelEvalStartTimeUtc = DateTime.UtcNow;
            DateTime modelEvalStartTimeLocal = modelEvalStartTimeUtc.ToLocalTime();
            Trace.WriteLine($"PredictiveHibernateModelEvaluator.EvaluateModel: start UTC={modelEvalStartTimeUtc}, local={modelEvalStartTimeLocal}, BootId={csEnterReasonEventData.BootId}, ScenarioInstanceIdV2={csEnterReasonEventData.ScenarioInstanceIdV2}");

            //For diagnosing issues in model execution
            if (predictiveHibernateData.model == null)
            {
                Trace.WriteLine("PredictiveHibernateModelEvaluator.EvaluateModel: WARNING: Skipping model evaluation - no model loaded");
                return;
            }

            //Skip model evaluation if it's a user-wake after CS entry
            if (csEnterReasonEventData.Reason == (int)DataSourceLib.WindowsEventDataSource.CsEntryReasons.UserActivityWake)
            {
                Trace.WriteLine("PredictiveHibernateModelEvaluator.EvaluateModel: Skipping model evaluation - CS enter reason = "+ csEnterReasonEventData.ReasonString);
                return;
            }
            //For tracking timing from here-on
            Stopwatch stopwatch = new Stopwatch();
            // Timing starts only after the reason and model checks, so skipped evaluations report
            // no elapsed time.
            stopwatch.Start();

            //Create evaluation event data that will be sent out once the evaluation is completed
            ModelEvaluationEventData evaluationEventData = new ModelEvaluationEventData();
            //Start of model evalaution time
            evaluationEventData.evalTimestampUtc = modelEvalStartTimeUtc;
            //Associated CS entry reason for this model evaluation
            evaluationEventData.csEnterReasonData = csEnterReasonEventData;
            //Generate all inputs based on CS entry event to the model for evaluation    
            evaluationEventData.modelEvalResults.input = GenerateModelInputs(modelEvalStartTimeLocal, csEnterReasonEventData);
            
            // GenerateModelInputs turns any exception into null. This check stops a null input
            // from reaching the model.
            if (evaluationEventData.modelEvalResults.input == null)
            {
                Trace.WriteLine("PredictiveHibernateModelEvaluator.EvaluateModel: ERROR: model evaluation failed - input null");
                return;
            }

            // Identify the type of model to be evaluated
            if ((csEnterReasonEventData.Reason == (int)DataSourceLib.WindowsEventDataSource.CsEntryReasons.ReducedSessionDisplay) ||
                (csEnterReasonEventData.Reason == (int)DataSourceLib.WindowsEventDataSource.CsEntryReasons.ReducedSessionSleepTimer))
            {
                // Only the two reduced-session reasons count as RsEntry. Every other reason,
                // including unlisted ones, is treated as CsEntry.
                evaluationEventData.modelEvaluationType = ModelEvaluationType.RsEntry;
            }

            else
            {
                evaluationEventData.modelEvaluationType = ModelEvaluationType.CsEntry;
            }

            //evaluate the model using the inputs from above
            evaluationEventData.modelEvalResults.output = predictiveHibernateData.model.EvaluateModel(evaluationEventData.modelEvalResults.input);

            // A timestamp mismatch is only traced, and evaluation continues.
            if(evaluationEventData.evalTimestampUtc < evaluationEventData.csEnterReasonData.timestampUtc)
            {
                Trace.WriteLine("PredictiveHibernateModelEvaluator.EvaluateModel: WARNING: invalid timestamps - prediction appears to have happened before CS entry");
            }

            //Log the outputs
            if (evaluationEventData.modelEvalResults.output != null)
            {
                Trace.WriteLine("PH - Outputs: label: " + evaluationEventData.modelEvalResults.output.label.ToString() + ", Probability 0: " + evaluationEventData.modelEvalResults.output.probabilities[0].ToString() + ", Probability 1: " + evaluationEventData.modelEvalResults.output.probabilities[1].ToString() +  ", ModelEvaluationType = "+ evaluationEventData.modelEvaluationType.ToString());

            }
            else
            {
                // Returning here means ModelsEvaluated fires only when both input and output are
                // non-null.
                Trace.WriteLine("PredictiveHibernateModelEvaluator.EvaluateModel: ERROR: model evaluation failed - output null");
                return;
            }

            //stop the timer
            stopwatch.Stop();
            // The elapsed time covers input generation and model evaluation together.
            evaluationEventData.modelEvaluationTime_ms = stopwatch.ElapsedMilliseconds;
            Trace.WriteLine($"PredictiveHibernateModelEvaluator.EvaluateModel: elapsed time since start = {evaluationEventData.modelEvaluationTime_ms} ms");


            //Trigger event to doing anything with the results
            ModelsEvaluated?.Invoke(evaluationEventData);

        }

        //Used to stop evaluation when the legacy Power Manager requires Predictive Hibernate Evaluator to stop running as modules are mutually exclusive
        public void Enable(bool enable)
        {
            evaluationEnabled = enable;
        }

 
        /// <summary>
        /// Converts any exception into a null return. currentTimeLocal only drives day and hour;
        /// the activity and AC windows use DateTime.UtcNow at call time instead.
        /// </summary>
        public PredictiveHibernateModel.ModelInput GenerateModelInputs(DateTime currentTimeLocal, DataSourceLib.WindowsEventDataSource.CsEntryReasonEventData csEnterReasonEventData)
        {                      

            PredictiveHibernateModel.ModelInput modelInput = new PredictiveHibernateModel.ModelInput();
            try
            {
                // Only the single reason number is passed, as text: reason 5 becomes "5".
                modelInput.screenOffEnterReason = csEnterReasonEventData.Reason.ToString();
                modelInput.isPowerSourceAc = predictiveHibernateData.lastAcDcStatus == Win32API.SYSTEM_POWER_CONDITION.PoAc;
                modelInput.isAudioActive = Win32API.IsAudioActive();

                modelInput.hibernateTimeoutSettingInSec = PredictiveHibernateDataSource.GetHibernateIdle();
                
                modelInput.isHibernateEnabled = Win32API.IsHibernateAvailable();
                modelInput.hibernateBudgetPercentage = PredictiveHibernateDataSource.GetStandbyBudgetPercent();
                modelInput.entryBatteryRemainingCapacity = csEnterReasonEventData.BatteryRemainingCapacityOnEnter;
                modelInput.entryBatteryFullCapacity = csEnterReasonEventData.BatteryFullChargeCapacityOnEnter;
                modelInput.isEnergySaverActive = SystemSettings.IsEnergySaverActive();
                modelInput.isCommercial = SystemSettings.IsDeviceCommercial();
                modelInput.isEducation = SystemSettings.IsDeviceEducational();

                modelInput.productName = Input_ProductName;
                modelInput.productLine = Input_ProductLine;

                // GenerateOutputs reads the result by position in isUserActiveIndices, so it must
                // have a bit for every index.
                modelInput.isUserActive = predictiveHibernateData.WasUserActiveDuringTimeWindows(PredictiveHibernateModel.ModelInput.isUserActiveIndices, DateTime.UtcNow);
                modelInput.isOnAc = predictiveHibernateData.WasOnAcDuringTimeWindows(PredictiveHibernateModel.ModelInput.isOnAcIndices, DateTime.UtcNow);
                // Sunday becomes "7" here; see ConvertDayOfWeekToString.
                modelInput.dayOfWeek = PredictiveHibernateModel.ConvertDayOfWeekToString(currentTimeLocal.DayOfWeek);
                modelInput.hourOfDay = PredictiveHibernateModel.ConvertHourOfDayToString(currentTimeLocal.Hour);
            }
            catch (Exception e)
            {
                Trace.WriteLine("PH - GenerateModelInputs: " + e.ToString() + ")");
                modelInput = null;
            }


            return modelInput;
        }


        //Invoked as soon as a CS entry is captured 
        public void TriggerImmediateModelEvaluation(DataSourceLib.WindowsEventDataSource.CsEntryReasonEventData csEnterData)
        {
            // Events that arrive while evaluation is disabled are dropped, not queued.
            if (evaluationEnabled)
            {
                //Generate model inputs and evaluate
                EvaluateModel(csEnterData);

            }
        }


        /// <summary>
        /// Only unsubscribes. The model held by the data manager is not disposed here.
        /// </summary>
        public void Dispose()
        {

            //Unsubsribe evets
            DataSourceLib.WindowsEventDataSource.CsEnteredEvent -= TriggerImmediateModelEvaluation;
        }

        
        
    }
}
