using LadybugCore.Interfaces;
using LadybugCore.Model;
using LadybugCore.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using static SurfaceMLService.Pcc.PccModel;
using System.Threading;
using LadybugCore.Services;
using SurfaceMLService.Pcc;
using SurfaceMLService.Devices;
using static SurfaceMLService.Pcc.PccEvaluationAnalyzer;
using Microsoft.Extensions.Logging;
using SurfaceCommonHeaders;

namespace DataSourceLib.DataSources
{
    /* The Pcc data source has the following responsibilities:
     *  - periodically execute ML model evaluation
     *      - collect live data for evaluation
     *      - trigger ML evaluation
     *      - process ML evaluation output and send to relevant components
     *  - guarantee that hardware is in the state specified by the latest prediction
     *  - publish data (to a DataPublisher
     *  - generate commands
     */
    /* It is expected that one instance of this class is created per ML model
     * (even if multiple versions [e.g. one static and one cloud computed] of the same 
     * ML model [based on the same training data and architecture] exist). 
     */
    public class PccDataSource : DataSource
    {
        /// <summary>
        /// One entry per comma-separated file name in the model record, in list order. The
        /// constructor fills it and Dispose releases it.
        /// </summary>
        private List<PccModel> pccModelDataList = new List<PccModel>();
        private PccDataManager pccDsData;
        private PccModelEvaluator modelEvaluator;
        private PccEvaluationAnalyzer pccAnalysis;
        private PccTelemetryManager pccTelemetryManager;
        private string smlsVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

        Timer BatteryDataGatherPoller;
        /// <summary>
        /// 600000 ms is 10 minutes. The first gather runs at once because the due time below is 0.
        /// </summary>
        private const int BATTERY_DATA_GATHER_POLL_PERIOD_MILLISECONDS = 600000;         // 10 minutes

        // command GUIDs
        private static Guid PCC_DEBUG_TEST_CMD = new Guid("85D53CBA-18C2-49E9-995A-3FE76C916D23");

        /// <summary>
        /// This list is static, so all instances share it. GenerateCommandDescriptors writes each
        /// new instance's SourceId into these same objects.
        /// </summary>
        static readonly List<CommandDescriptor> pccCommandList = new List<CommandDescriptor>
        {
            new CommandDescriptor { Id = PCC_DEBUG_TEST_CMD, Name = "pccDebugTest" },
        };
        private MLModel mlModelRecord;
        private Microsoft.Extensions.Logging.ILogger<SurfaceMLService.Worker> logger;

        // variables
        ushort lastProtectionStatusRead = 0;

        /// <summary>
        /// Constructor for the PCC DataSource
        /// </summary>
        /// <param name="modelRecord">ML model DB record</param>
        /// <param name="store"></param>
        /// <param name="meta_store"></param>
        /// <param name="ram_store"></param>
        /// <param name="my_logger">ILogger to use</param>
        /// <param name="client"></param>
        public PccDataSource(MLModel modelRecord, IStore store, IStore meta_store, IStore ram_store, ILogger<SurfaceMLService.Worker> my_logger, DataClient client = null) : 
            base("PCC (" + modelRecord.Name + ")", modelRecord.DataSourceDescriptorId, store, meta_store, ram_store, client, false)
        {
            /* Tasks:
             *  - Initialize local variables
             *  - create ML evaluation object
             *  - create DB record for command descriptors
             *  - set up local variables
             */
            logger = my_logger;

            // init local variables
            mlModelRecord = modelRecord;

            // set parent to EMI
            Descriptor.ParentId = modelRecord.ParentId;
            Descriptor.Deletable = true;
            // The descriptor is persisted here, before model loading below can throw.
            metaStore.Update(Descriptor);

            // make sure our initial poll rate is right. Note: these will be overwritten on the next polling period without DsConfig.force true.
            dsConfig.PollPeriodms = mlModelRecord.PollRateMs;
            dsConfig.CollectionMode = DatasourceConfig.COLLECTION_MODE.POLL_AND_PUSH;
            metaStore.Update(dsConfig);

            if (mlModelRecord == null)
            {
                System.Diagnostics.Trace.WriteLine("PccDataSource: ERROR mlModelRecord null: " + modelRecord.Name);
                throw new Exception("PccDataSource: ERROR mlModelRecord null: " + modelRecord.Name);
            }
            // FileName is a comma-separated list of manifest resource names in this assembly. Each
            // name's position becomes the index passed to PccModel, so "A,B" loads two models with
            // indices 0 and 1.
            string[] ModelNames = mlModelRecord.FileName.Split(',');
            if (ModelNames == null || ModelNames.Length == 0)
            {
                System.Diagnostics.Trace.WriteLine("PccDataSource: ERROR model file name list is empty or not large enough, modelId: " + mlModelRecord.Id.ToString());
                throw new Exception("PccDataSource: ERROR model file name list is empty or not large enough, modelId: " + mlModelRecord.Id.ToString());
            }
            var CurrentAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            for(int i = 0; i < ModelNames.Count(); i++)
            {
                // The stream is disposed as soon as PccModel's constructor returns, so PccModel
                // must read all it needs while it is being constructed.
                using (Stream model = CurrentAssembly.GetManifestResourceStream(ModelNames[i]))
                {
                    pccModelDataList.Add(new PccModel(model, i));
                }
                System.Diagnostics.Trace.WriteLine("model path: " + ModelNames[i]);
            }

            // This is built only after every model has loaded, because it takes the full model
            // list.
            pccDsData = new PccDataManager(smlsVersion, SourceId, store, pccModelDataList);
            TryCreateDataItemMeta(pccDsData.GenerateMetaData());

            GenerateCommandDescriptors(metaStore);

            // create evaluator object
            modelEvaluator = new PccModelEvaluator(
                pccDsData
                , 1800000                         // 1/2 hour eval period
                );
            // Handlers are attached before Enable(true) below, so the first evaluation always has
            // a subscriber.
            modelEvaluator.ModelsEvaluated += ModelEvaluationEvent;

            // create analyzer object
            pccAnalysis = new PccEvaluationAnalyzer(pccDsData, 3600000);       // 1 hour analysis period
            pccAnalysis.EvaluationsAnalyzed += EvaluationAnalysisEvent;

            // create pccTelemetryManager
            pccTelemetryManager = new PccTelemetryManager(pccDsData, smlsVersion, 3600000, 86400000);      // push telemetry every hour, reset every day
            pccTelemetryManager.TelemetryPushed += TelemetryPushEvent;

            // apply call ResetPoller earliest after initialization (for polled data sources)
            // call ResetPoller here, but explicitly disable first evaluation if currently running predictions,
            // wait for the first full observation window to have new data.
            ResetPoller(false);

            // enable evaluator polling
            modelEvaluator.Enable(true);

            // The timer callback runs on a thread-pool thread, independent of the evaluator's
            // events. lastProtectionStatusRead is read and written only from this callback.
            BatteryDataGatherPoller = new Timer(s => {
                GatherRequiredMiscBatteryData();
            });
            BatteryDataGatherPoller.Change(0                                        // start immediately
                , BATTERY_DATA_GATHER_POLL_PERIOD_MILLISECONDS);                    // and restart after this

            // trigger cloud-based analysis generation immediately after startup
            pccAnalysis.TriggerDeferredEvaluationAnalysis(15000);
            // The telemetry build is deferred 20 s, which is 5 s after the analysis trigger above.
            pccTelemetryManager.TriggerDeferredTelemetryBuild(20000);
        }

        /// <summary>
        /// ParentId is set to this source's id on the shared static descriptors before they are
        /// inserted.
        /// </summary>
        private void GenerateCommandDescriptors(IStore metaStore)
        {
            // always run at start to generate record in DB for avail commands. If the records already exist, the inserts will fail silently 
            List<Record> cmds = new List<Record>();
            foreach (var cmd in pccCommandList)
            {
                cmd.ParentId = SourceId;
                cmds.Add(cmd);
            }
            metaStore.Create(cmds);
        }

        /// <summary>
        /// Queries the SAM firmware on every call. It returns true only when the query succeeds and
        /// the feature is both supported and enabled. A failed query counts as disabled.
        /// </summary>
        private bool IsPccEnabledInFirmware()
        {
            bool pccEnabled = false;

            SshInterface.TcBatteryData_PccExtInfo pccExtInfo = new SshInterface.TcBatteryData_PccExtInfo();

            if (SshInterface.TcBatteryCmd_GetPccExtInfo(SshInterface.TargetId.Sam, ref pccExtInfo))
            {
                if (Convert.ToBoolean(pccExtInfo.featureEnabled) && Convert.ToBoolean(pccExtInfo.featureSupported))
                {
                    pccEnabled = true;
                }
            }

            else
            {
                System.Diagnostics.Trace.WriteLine("ERROR: TcBatteryCmd_GetPccExtInfo() Failed!");
            }

            System.Diagnostics.Trace.WriteLine("PCC enabled: " + pccEnabled.ToString());
               
            return pccEnabled;
        }


        /// <summary>
        /// Evaluation model complete event handler
        /// </summary>
        /// <param name="modelEvalResults">ML model output</param>
        private void ModelEvaluationEvent(DateTime timeStamp, List<ModelEvaluationResult> modelEvalResults)
        {
            System.Diagnostics.Trace.WriteLine("PccDataSource: ModelEvaluationEvent");

            var fwPrediction = SendPredictionsToComponents(modelEvalResults);        // publish evaluation outputs to other components

            PublishData(pccDsData.GenerateModelEvaluationDataPoints(timeStamp, modelEvalResults));
            // fwPrediction is the status returned by SendPredictionsToComponents: the packed
            // prediction bytes on success, or the fail or skip value.
            PublishData(pccDsData.GeneratePredictionsSentToFirmwareDataPoint(timeStamp, fwPrediction));
        }


        private void EvaluationAnalysisEvent(List<EvaluationAnalysisData> analyses, DateTime lastEvaluationAnalyzedTime)
        {
            PublishData(pccDsData.GenerateModelEvaluationAnalysisDataPoints(analyses, lastEvaluationAnalyzedTime));
            System.Diagnostics.Trace.WriteLine("PccDataSource: EvaluationAnalysisEvent");
        }

        private void TelemetryPushEvent(DateTime telemetryPushTime)
        {
            PublishData(pccDsData.GenerateTelemetryPushDataPoints(telemetryPushTime));
            System.Diagnostics.Trace.WriteLine("PccDataSource: TelemetryPushEvent");
        }

        private void BatteryProtectionStatusDataGathered(DateTime timeStamp, ushort value)
        {
            PublishData(pccDsData.GenerateBatteryProtectionStatusDataPoint(timeStamp, value));
            System.Diagnostics.Trace.WriteLine("PccDataSource: BatteryProtectionStatusDataGatherEvent");
        }

        /// <summary>
        /// Send prediction decisions to the components that take input based off of it
        /// </summary>
        /// <param name="modelEvalResults">evaluation results</param>
        /// <returns>reweight status last sent (0 success, -1 failed to send, -2 skipped due to disabled behavior</returns>
        private int SendPredictionsToComponents(List<ModelEvaluationResult> modelEvalResults)
        {
            int fwpredictionSentStatus = 0;
            // Slots with no result stay 0. Results whose offset is at or beyond the max count are
            // dropped.
            byte[] predictions = new byte[Battery.Constants.BatteryMaxPccPredictionCount];
            // This holds the highest offset seen, not a count. Results at offsets 0..3 give 3, and
            // with no results it stays 0.
            int offsetCount = 0;

            foreach (ModelEvaluationResult modelEval in modelEvalResults)
            {
                if (modelEval.modelHourOffset < Battery.Constants.BatteryMaxPccPredictionCount)
                {
                    predictions[modelEval.modelHourOffset] = (byte)modelEval.output.label;

                    if (modelEval.modelHourOffset > offsetCount)
                        offsetCount = modelEval.modelHourOffset;
                }
            }

            // This log reads indexes 0..7 directly, so BatteryMaxPccPredictionCount must be at
            // least 8.
            System.Diagnostics.Trace.WriteLine("Prediction Update: " + predictions[0].ToString() + " " + predictions[1].ToString() + " " + predictions[2].ToString() + " " +
                predictions[3].ToString() + " " + predictions[4].ToString() + " " + predictions[5].ToString() + " " + predictions[6].ToString() + " " +
                predictions[7].ToString() + " (" + Convert.ToString(fwpredictionSentStatus, 2) + ")");

            // send/publish evaluation output to other components
            if (mlModelRecord.OutputBehaviorEnabled && IsPccEnabledInFirmware())
            {
                if (SshInterface.TcBatteryCmd_PccPredictionUpdate(SshInterface.TargetId.Sam, predictions, offsetCount))
                {
                    // On success, the status is the sent prediction bytes packed into an int by
                    // PccUtility.
                    fwpredictionSentStatus = PccUtility.FwPredictionByteArrayToInt(predictions);
                }
                else
                {
                    fwpredictionSentStatus = PccUtility.PredictionSendFailValue;
                    System.Diagnostics.Trace.WriteLine("Firmware Prediction FAILED to send (" + Convert.ToString(fwpredictionSentStatus, 2) + ")");
                }
            }
            else
            {
                fwpredictionSentStatus = PccUtility.PredictionSendSkipValue;
                System.Diagnostics.Trace.WriteLine("Skipping Firmware Prediction Update: behavior disabled (" + Convert.ToString(fwpredictionSentStatus, 2) + ")");
            }

            // SMF always receives the predictions, whether the firmware send succeeded, failed or
            // was skipped.
            if (!SmfInterface.SendPccPredictionUpdate(predictions, offsetCount))
                System.Diagnostics.Trace.WriteLine("Smf Prediction FAILED to send (" + Convert.ToString(fwpredictionSentStatus, 2) + ")");
   
            return fwpredictionSentStatus;
        }

        private void GatherRequiredMiscBatteryData()
        {
            DateTime dataReadTimestamp = DateTime.UtcNow;       // use this timestamp until all transactions complete, for single calculation of ellapsed time for all reads

            ushort v = 0;
            // read battery protectiong status actual data at poll period, not watch for faults, as this can throw spurious errors if other things are changing the DC/DC state while we are reading.
            if (!SshInterface.TcBatteryCmd_GetProtectionStatus(SshInterface.TargetId.Sam, ref v))
                return;
            // Data is published only when the value changes. Because the start value is 0, a first
            // reading of 0 is not published. A failed read returns early and leaves the last value
            // unchanged.
            if (v != lastProtectionStatusRead)
            {
                lastProtectionStatusRead = v;
                BatteryProtectionStatusDataGathered(dataReadTimestamp, v);
            }
        }

        protected override void HandleCommand(DatasourceCommand cmd)
        {
            // A known command is only logged with its arguments; no action is taken.
            CommandDescriptor commandData = pccCommandList.FirstOrDefault(r => r.Id == cmd.CmdId);
            if (commandData != null)
            {
                System.Diagnostics.Trace.WriteLine("Recieved Command: " + commandData.Name);
                for (int i = 0; i < cmd.Arguments.Count; i++)
                {
                    System.Diagnostics.Trace.WriteLine("Arguments[" + i.ToString() + "]:" + cmd.Arguments[i]);
                }
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("ERROR: received command unkown (" + cmd.CmdId.ToString() + ")");
            }
        }

        /// <summary>
        /// Stop poller and release all resources
        /// </summary>
        public override void Dispose()
        {
            /* Tasks:
             * - Free ML resources
             */

            BatteryDataGatherPoller.Dispose();
            // The evaluator, analyzer and telemetry manager all use pccDsData, so they are
            // disposed before the models it holds.
            modelEvaluator.Dispose();
            pccAnalysis.Dispose();
            pccTelemetryManager.Dispose();
            foreach (var pccModelData in pccModelDataList)
            {
                // The models are owned here, having been created in the constructor from resource
                // streams.
                pccModelData.Dispose();
            }
            base.Dispose();
        }
    }
}
