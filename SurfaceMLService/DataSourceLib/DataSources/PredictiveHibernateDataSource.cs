/*
 * Runs one embedded predictive-hibernate model as a polled data source. The constructor loads the
 * single model resource and builds a shared data manager, then wires an evaluator, an hourly
 * evaluation analyzer and an hourly telemetry manager to handlers that publish their data points.
 * Each evaluation reaches ModelEvaluationEvent, which compares the second class probability with a
 * threshold. Only when EnableHibernateAction is true does it write a short DC hibernate timeout
 * into the balanced power scheme and reapply that scheme. Static helpers read the current
 * hibernate timeout and standby budget and check the product ID for feature support.
 */
using LadybugCore.Interfaces;
using LadybugCore.Model;
using LadybugCore.Services;
using LadybugCore.Utilities;
using Microsoft.Extensions.Logging;
using static SurfaceCommonHeaders.StandardTypes;
using SurfaceMLService.Devices;
using SurfaceMLService.PredictiveHibernate;
using SurfaceMLService.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using static SurfaceMLService.PredictiveHibernate.PredictiveHibernateEvaluationAnalyzer;
using static SurfaceMLService.PredictiveHibernate.PredictiveHibernateModelEvaluator;

namespace DataSourceLib.DataSources
{
    /* The Predictive Hibernate data source has the following responsibilities:
     *  - periodically execute ML model evaluation
     *  - respond to probabilities to set hibernate timeouts
     *  - publish data (to a DataPublisher
     *  - generate commands
     */
    /* It is expected that one instance of this class is created per ML model
     * (even if multiple versions [e.g. one static and one cloud computed] of the same 
     * ML model [based on the same training data and architecture] exist). 
     */
    public class PredictiveHibernateDataSource : DataSource
    {
        /// <summary>
        /// Database record this source was built from; the constructor reads its PollRateMs,
        /// FileName and Id.
        /// </summary>
        MLModel mlModelRecord;
        private PredictiveHibernateModel predictiveHibernateModel;
        /// <summary>
        /// Executing assembly version as text, passed to the data manager and the telemetry
        /// manager.
        /// </summary>
        private string smlsVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

        private Microsoft.Extensions.Logging.ILogger<SurfaceMLService.Worker> logger;
        /// <summary>
        /// Starts at 65535 and is overwritten by GetHibernateIdle just before the predicted timeout
        /// is written.
        /// </summary>
        private uint userHibernateIdle = 65535;

        /// <summary>
        /// Single data manager shared by the evaluator, analyzer and telemetry manager; each
        /// handler here turns their output into data points through it.
        /// </summary>
        private PredictiveHibernateDataManager predictiveHibernateDsData;
        private PredictiveHibernateModelEvaluator modelEvaluator;
        private PredictiveHibernateTelemetryManager phTelemetryManager;
        private PredictiveHibernateEvaluationAnalyzer phAnalyzer;


        /// <summary>
        /// While this is false, ModelEvaluationEvent only logs a positive prediction and publishes
        /// data; none of the power-setting reads or writes run.
        /// </summary>
        private static readonly bool EnableHibernateAction = false;                           // temporary changes for debugging
        /// <summary>
        /// Compared with &gt;=, so a probability of exactly 0.5 counts as predicted hibernation
        /// while 0.49 does not.
        /// </summary>
        private static readonly double TriggerHibernationProbabilityThreshold = 0.5;
        /// <summary>
        /// DC hibernate timeout that is written when hibernation is predicted.
        /// </summary>
        private static readonly UInt32 PredictedHibernateTimeoutSeconds = 60;
        /// <summary>
        /// Power scheme, subgroup and setting identifiers, passed by reference to the Win32 power
        /// read and write calls.
        /// </summary>
        private static Guid GUID_SCHEME_BALANCED = new Guid("381b4222-f694-41f0-9685-ff5bb260df2e"); //this is a GUID for the balanced power plan
        private static Guid GUID_SLEEP_SUBGROUP = new Guid("238C9FA8-0AAD-41ED-83F4-97BE242C8F20");
        private static Guid GUID_HIBERNATETIMEOUT = new Guid("9D7815A6-7EE4-497E-8888-515A05F02364");
        private static Guid GUID_PRESENCEAWAREPOWERBEHAVIOR_SUBGROUP = new Guid("8619b916-e004-4dd8-9b66-dae86f806698");
        private static Guid GUID_STANDBYBUDGETPERCENT = new Guid("9fe527be-1b70-48da-930d-7bcf17b44990");
        private static UInt32 HIBERNATEIDLE_SIZE = 4;

        // command GUIDs
        private static Guid PREDICTIVE_HIBERNATE_DEBUG_TEST_CMD = new Guid("0AE8CF81-BCBA-4EA4-ADD5-2E85718EDD8F");

        /// <summary>
        /// Static, so every instance shares the same descriptor objects; HandleCommand looks
        /// incoming command ids up in this list.
        /// </summary>
        static readonly List<CommandDescriptor> predictiveHibernateCommandList = new List<CommandDescriptor>
        {
            new CommandDescriptor { Id = PREDICTIVE_HIBERNATE_DEBUG_TEST_CMD, Name = "PredictiveHibernateDebugTest" },
        };
        /// <summary>
        /// Constructor for the PredictiveHibernate DataSource
        /// </summary>
        /// <param name="modelRecord">ML model DB record</param>
        /// <param name="store"></param>
        /// <param name="meta_store"></param>
        /// <param name="ram_store"></param>
        /// <param name="my_logger">ILogger to use</param>
        /// <param name="client"></param>
        public PredictiveHibernateDataSource(MLModel modelRecord, IStore store, IStore meta_store, IStore ram_store, ILogger<SurfaceMLService.Worker> my_logger, DataClient client = null) : 
            base("PredictiveHibernate (" + modelRecord.Name + ")", modelRecord.DataSourceDescriptorId, store, meta_store, ram_store, client, false)
        {
            logger = my_logger;

            // init local variables
            mlModelRecord = modelRecord;

            // set parent to EMI
            Descriptor.ParentId = modelRecord.ParentId;
            // Marks the descriptor deletable and stores it under the model record's parent.
            Descriptor.Deletable = true;
            metaStore.Update(Descriptor);

            // make sure our initial poll rate is right. Note: these will be overwritten on the next polling period without DsConfig.force true.
            dsConfig.PollPeriodms = mlModelRecord.PollRateMs;
            // Both config fields are written to the meta store before ResetPoller runs at the end
            // of the constructor.
            dsConfig.CollectionMode = DatasourceConfig.COLLECTION_MODE.POLL_AND_PUSH;
            metaStore.Update(dsConfig);

            if (mlModelRecord == null)
            {
                System.Diagnostics.Trace.WriteLine("PredictiveHibernateDataSource: ERROR mlModelRecord null: " + modelRecord.Name);
                throw new Exception("PredictiveHibernateDataSource: ERROR mlModelRecord null: " + modelRecord.Name);
            }
            // FileName is a comma-separated list and this source accepts exactly one entry, so a
            // value such as "a,b" yields two names and throws below.
            string[] ModelNames = mlModelRecord.FileName.Split(',');
            if (ModelNames == null || ModelNames.Length == 0 || ModelNames.Length > 1)
            {
                System.Diagnostics.Trace.WriteLine("PredictiveHibernateDataSource: ERROR model file name list is empty or too many, modelId: " + mlModelRecord.Id.ToString());
                throw new Exception("PredictiveHibernateDataSource: ERROR model file name list is empty or too many, modelId: " + mlModelRecord.Id.ToString());
            }
            var currentAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            // The model is read from a manifest resource of this assembly named exactly as in
            // FileName. The stream is disposed as soon as the constructor returns, so
            // PredictiveHibernateModel must finish reading it there.
            using (Stream model = currentAssembly.GetManifestResourceStream(ModelNames[0]))
            {
                predictiveHibernateModel = new PredictiveHibernateModel(model);
            }
            System.Diagnostics.Trace.WriteLine("PredictiveHibernateDataSource: model path: " + ModelNames[0]);

            // Takes the loaded model, so it has to follow the resource load; its metadata items
            // are then registered for this source through TryCreateDataItemMeta.
            predictiveHibernateDsData = new PredictiveHibernateDataManager(smlsVersion, SourceId, store, predictiveHibernateModel);
            TryCreateDataItemMeta(predictiveHibernateDsData.GenerateMetaData());

            // create evaluator object
            modelEvaluator = new PredictiveHibernateModelEvaluator(predictiveHibernateDsData);
            // The handler is attached before Enable(true) at the end of the constructor, so the
            // first evaluation already has a subscriber.
            modelEvaluator.ModelsEvaluated += ModelEvaluationEvent;

            // Runs after the base constructor has set SourceId, because each descriptor is
            // parented to it.
            GenerateCommandDescriptors(metaStore);

            // create telemetry manager
            phTelemetryManager = new PredictiveHibernateTelemetryManager(predictiveHibernateDsData, smlsVersion, 3600000, 86400000);      // push telemetry every hour, reset every day
            // Each push publishes the data manager's telemetry points through TelemetryPushEvent.
            phTelemetryManager.TelemetryPushed += TelemetryPushEvent;

            // create analyzer object
            phAnalyzer = new PredictiveHibernateEvaluationAnalyzer(predictiveHibernateDsData, 3600000);       // run analysis once an hour
            // Results of the hourly analysis arrive in EvaluationAnalysisEvent and are published
            // there.
            phAnalyzer.EvaluationsAnalyzed += EvaluationAnalysisEvent;

             // call ResetPoller earliest after initialization (for polled data sources)
            ResetPoller(false);

            // enable evaluator polling
            modelEvaluator.Enable(true);
        }


        /// <summary>
        /// Static check that needs no instance. It asks the device for its product info and returns
        /// true only for the five product IDs listed; a failed query returns false.
        /// </summary>
        public static bool IsPredictiveHibernateFeatureSupported()
        {
            bool retVal = false;

            ProductInfo productInfoResponse = new ProductInfo();

            // query targeting variables using SshInterface calls
            if (!SshInterface.TcSamCmd_GetProductInfo(SshInterface.TargetId.Sam, ref productInfoResponse))
            {
                System.Diagnostics.Trace.WriteLine("IsPredictiveHibernateFeatureSupported: ERROR: TcSamCmd_GetProductInfo() Failed!");
                return false;       // don't think we can recover from this
            }

            System.Diagnostics.Trace.WriteLine("IsPredictiveHibernateFeatureSupported: ProductID = " + ((ushort)productInfoResponse.ProductId).ToString());
            switch (productInfoResponse.ProductId)
            {
                case ProductIdType.ProductIdType905SLT10:
                case ProductIdType.ProductIdType905SLT11:
                case ProductIdType.ProductIdType906SLT10:
                case ProductIdType.ProductIdType906SLT11:
                case ProductIdType.ProductIdType912Qul:
                    {
                        retVal = true;
                        break;
                    }
                // Any other product ID reports the feature as unsupported.
                default:
                    {
                        retVal = false;
                        break;
                    }
            }

            return retVal;
        }

        /// <summary>
        /// Reads the balanced scheme's DC (battery) hibernate timeout in seconds. A nonzero return
        /// is only logged, and buffer is returned either way, so callers get whatever value the
        /// call left in it.
        /// </summary>
        public static uint GetHibernateIdle()
        {
            uint buffer;
            // The first argument is passed as IntPtr.Zero; a return value of 0 means success, and
            // any other value is treated as an error.
            uint returnValue = Win32API.PowerReadDCValueIndex(IntPtr.Zero, ref GUID_SCHEME_BALANCED, ref GUID_SLEEP_SUBGROUP, ref GUID_HIBERNATETIMEOUT, out buffer);

            if (returnValue != 0)
            {
                System.Diagnostics.Trace.WriteLine("GetHibernateIdle: PowerReadDCValueIndex error");
            }
            else
            {
                System.Diagnostics.Trace.WriteLine($"GetHibernateIdle: {buffer} seconds");
            }

            return buffer;
        }

        /// <summary>
        /// Same read pattern as GetHibernateIdle, here for the standby budget percentage in the
        /// balanced scheme's presence-aware power behavior subgroup.
        /// </summary>
        public static uint GetStandbyBudgetPercent()
        {
            uint buffer;
            uint returnValue = Win32API.PowerReadDCValueIndex(IntPtr.Zero, ref GUID_SCHEME_BALANCED, ref GUID_PRESENCEAWAREPOWERBEHAVIOR_SUBGROUP, ref GUID_STANDBYBUDGETPERCENT, out buffer);

            if (returnValue != 0)
            {
                System.Diagnostics.Trace.WriteLine("GetHibernateIdle: PowerReadDCValueIndex error");
            }
            else
            {
                System.Diagnostics.Trace.WriteLine($"GetStandbyBudgetPercent: {buffer}%");
            }

            return buffer;
        }

        private void GenerateCommandDescriptors(IStore metaStore)
        {
            // always run at start to generate record in DB for avail commands. If the records already exist, the inserts will fail silently 
            List<Record> cmds = new List<Record>();
            // Each descriptor gets this source's SourceId as its parent before the whole list is
            // created in one call.
            foreach (var cmd in predictiveHibernateCommandList)
            {
                cmd.ParentId = SourceId;
                cmds.Add(cmd);
            }
            metaStore.Create(cmds);
        }


        /// <summary>
        /// Evaluation model complete event handler
        /// </summary>
        /// <param name="modelEvalEvent">ML model output</param>
        private void ModelEvaluationEvent(ModelEvaluationEventData modelEvalEvent)
        {
            // Taken once so the start log shows the same instant in both UTC and local time.
            DateTime processingStartTimestamp = DateTime.UtcNow;
            System.Diagnostics.Trace.WriteLine($"PredictiveHibernateDataSource.ModelEvaluationEvent: start UTC={processingStartTimestamp}, local={processingStartTimestamp.ToLocalTime()}.");
            System.Diagnostics.Trace.WriteLine($"PredictiveHibernateDataSource.ModelEvaluationEvent: output-based action enabled: {EnableHibernateAction}.");

            // Process the model evaluation results obj output from model to drive setting the hibernate idle time
            var modelResult = modelEvalEvent?.modelEvalResults;
            // A null event, result, input or output stops processing here, and nothing is
            // published for this evaluation.
            if (modelResult == null || modelResult.input == null || modelResult.output == null)
            {
                System.Diagnostics.Trace.WriteLine("PredictiveHibernateDataSource.ModelEvaluationEvent: ERROR model evaluation output returned null");
                return;
            }

            // probabilities[1] is the class taken as hibernation; for probabilities [0.3, 0.7],
            // 0.7 >= 0.5 takes this branch.
            if (modelResult.output.probabilities[1] >= TriggerHibernationProbabilityThreshold)
            {
                System.Diagnostics.Trace.WriteLine("PredictiveHibernateDataSource.ModelEvaluationEvent: hibernation predicted!");
                if (EnableHibernateAction)
                {
                    userHibernateIdle = PredictiveHibernateDataSource.GetHibernateIdle(); // Querying the original value because Windows might modify this itself

                    System.Diagnostics.Trace.WriteLine( "PredictiveHibernateDataSource.ModelEvaluationEvent: setting HibernateTimeout and active scheme");
                    // Writes PredictedHibernateTimeoutSeconds (60) as the balanced scheme's DC
                    // hibernate timeout; a failure is only logged, and the scheme is still
                    // reapplied.
                    uint returnValue = Win32API.PowerWriteDCValueIndex(IntPtr.Zero, ref GUID_SCHEME_BALANCED, ref GUID_SLEEP_SUBGROUP, ref GUID_HIBERNATETIMEOUT, PredictedHibernateTimeoutSeconds);

                    if (returnValue != 0)
                    {
                        System.Diagnostics.Trace.WriteLine( "PredictiveHibernateDataSource.ModelEvaluationEvent: PowerWriteDCValueIndex error");
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine($"Successfully wrote HIBERNATEIDLE = {PredictedHibernateTimeoutSeconds} at {DateTime.Now}");
                    }

                    // Reapplying the scheme makes the written value take effect; this activates
                    // the balanced scheme whichever scheme was active before.
                    returnValue = Win32API.PowerSetActiveScheme(IntPtr.Zero, ref GUID_SCHEME_BALANCED);                                         // WMI references `SetActivePwrScheme()`

                    if (returnValue != 0)
                    {
                        System.Diagnostics.Trace.WriteLine( "PredictiveHibernateDataSource.ModelEvaluationEvent: PowerSetActiveScheme error");
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine( "PredictiveHibernateDataSource.ModelEvaluationEvent: Successfully set active power scheme: " + GUID_SCHEME_BALANCED);
                    }
                }
                else {
                    System.Diagnostics.Trace.WriteLine("PredictiveHibernateDataSource.ModelEvaluationEvent: hibernation predicted, but hibernate action not enabled");
                }
            }
            else {
                System.Diagnostics.Trace.WriteLine("PredictiveHibernateDataSource.ModelEvaluationEvent: hibernation not predicted");
            }
            // Stamped after any power change so the published points record when output handling
            // finished; this line is reached on both prediction branches.
            modelEvalEvent.outputProcessedTimestampUtc = DateTime.UtcNow;
            PublishData(predictiveHibernateDsData.GenerateModelEvaluationEventDataPoints(modelEvalEvent));
        }


        /// <summary>
        /// Publishes the analyzer's results together with the time of the last evaluation they
        /// cover.
        /// </summary>
        private void EvaluationAnalysisEvent(List<EvaluationAnalysisData> analyses, DateTime lastEvaluationAnalyzedTime)
        {
            PublishData(predictiveHibernateDsData.GenerateModelEvaluationAnalysisDataPoints(analyses, lastEvaluationAnalyzedTime));
            System.Diagnostics.Trace.WriteLine("PredictiveHibernateDataSource: EvaluationAnalysisEvent");
        }

        /// <summary>
        /// Publishes telemetry data points for the push time supplied by the telemetry manager.
        /// </summary>
        private void TelemetryPushEvent(DateTime telemetryPushTime)
        {
            PublishData(predictiveHibernateDsData.GenerateTelemetryPushDataPoints(telemetryPushTime));
            System.Diagnostics.Trace.WriteLine("PredictiveHibernateDataSource: TelemetryPushEvent");
        }

        /// <summary>
        /// Matches the command id against the static list. For a known command only its name and
        /// arguments are traced, an unknown id is traced as an error, and no other action is taken.
        /// </summary>
        protected override void HandleCommand(DatasourceCommand cmd)
        {
            CommandDescriptor commandData = predictiveHibernateCommandList.FirstOrDefault(r => r.Id == cmd.CmdId);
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
            // The evaluator, analyzer and telemetry manager are disposed before the model and the
            // base source.
            modelEvaluator.Dispose();
            phAnalyzer.Dispose();
            phTelemetryManager.Dispose();
            predictiveHibernateModel.Dispose();
            base.Dispose();
        }
    }
}
