/*
 * Turns predictive hibernate model evaluations and their later analyses into flat DataPoint
 * records for a LadybugCore IStore, and rebuilds those objects from the same store. Each value is
 * stored under a GUID derived from the parent id and an enum index. All values of one evaluation
 * or analysis share a single timestamp, and that timestamp is the only link used to gather them
 * back. A marker record carrying the service version is written alongside, so readers first list
 * marker timestamps in a range and then query every field at exactly that timestamp, returning
 * null when any field is absent. The class also answers 15-minute window questions about AC power
 * and user presence, and keeps lastAcDcStatus current by listening to the store's Created event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SurfaceMLService.Utilities;
using LadybugCore;
using LadybugCore.Interfaces;
using LadybugCore.Model;
using static SurfaceMLService.Utilities.Win32API;
using LadybugCore.Utilities;
using DataSourceLib;
using static SurfaceMLService.Utilities.DataPointParsing;

namespace SurfaceMLService.PredictiveHibernate
{
    /// <summary>
    /// The PredictiveHibernateDataManager class manages the data that is recorded in a store that is used by the Predictive Hibernate model to train or evaluate, the results of which are also
    /// stored in this data store. It is also used by the PredictiveHibernateEvaluationAnalyzer to analyze the predictions vs the result - this data is also stored to be sent to the Ibiza cloud.
    /// This class is nothing more than a presentation layer: it places data into a LadybugCore IStore with some contract that the model knows - PredictiveHibernateModel.RecordModelTrainingData
    /// is then used to read from that same store and create the input instances for prediction, training, and eval.
    /// </summary>
    public class PredictiveHibernateDataManager
    {
        // Used to track creation of predictive hibernate model evaluations - to help with processing in PredictiveHibernateDataManager
        public static readonly System.Guid PREDICTIVE_HIBERNATE_MODEL_EVALUATION_CREATION_MARKER_GUID = new System.Guid("954CF603-ED6C-4BF7-8558-B5AF2E45E90A");

        // Used to track creation of predictive hibernate evaluation analyses - to help with processing in PredictiveHibernateDataManager
        public static readonly System.Guid PREDICTIVE_HIBERNATE_ANALYSIS_CREATION_MARKER_GUID = new System.Guid("1723C3B2-4059-4696-9A8B-AFB7D854E885");

        // Marks the latest timestamp we analyzed model evaluations for
        public static readonly System.Guid PREDICTIVE_HIBERNATE_LAST_EVALUATION_ANALYZED_MARKER_GUID = new System.Guid("2D0DD897-199D-4776-BC89-AAE2DAE5A3D8");

        // Marks updates of the hibernate timeout
        public static readonly System.Guid PREDICTIVE_HIBERNATE_HIBERNATE_TIMEOUT_UPDATE_GUID = new System.Guid("89CD9242-8B16-410C-8BB2-FF3FB462CE75");

        // Marks pushes of telemetry
        public static readonly System.Guid PREDICTIVE_HIBERNATE_TELEMETRY_PUSH_MARKER_GUID = new System.Guid("0E72653F-6D3E-4FC5-9C99-265F0E6B03E5");


        // Track the Ids of this model's components so we are consistent when we insert data into LadybugCore (likely non-unqiue ids will throw an exception)
        public class PredictiveHibernateModelDataGuids
        {
            /// <summary>
            /// Combined with the parent id in the constructor to form the base for every
            /// EvalDataKey GUID; changing it changes every evaluation id, so the readers in this
            /// class would stop finding records written under the old ids.
            /// </summary>
            public static readonly Guid MODEL_EVAL_META_DATA_BASE_GUID = new Guid("A49D2A03-28FA-404A-8C9F-B2993E2BD76F");

            /// <summary>
            /// Base for the EvalAnalysisDataKey GUIDs, combined with the parent id the same way as
            /// MODEL_EVAL_META_DATA_BASE_GUID and with the same consequence if it changes.
            /// </summary>
            public static readonly Guid MODEL_EVAL_ANALYSIS_META_DATA_BASE_GUID = new Guid("7BA9017A-F179-4A84-BF6B-0C1F93B21742");

            // If any entries are removed or rearranged other code may break! 
            // New entries should only be added to the end of this enum.
            public enum EvalDataKey
            {
                // Model input data
                In_ScreenOffEnterReason = 0,
                In_IsPowerSourceAc,
                /// <summary>
                /// Stored as text built by Utility.BitArrayToString and parsed back with
                /// Utility.StringToBitArray, not as a number.
                /// </summary>
                In_IsOnAcArray,
                In_IsAudioActive,
                In_IsHibernateEnabled,
                In_IsEnergySaverActive,
                In_HibernateTimeoutSettingInSec,
                In_HibernateBudgetPercentage,
                In_EntryBatteryRemainingCapacity,
                In_EntryBatteryFullCapacity,
                /// <summary>
                /// Kept as a string in Log; when the text is a whole number it is also parsed into
                /// Val.
                /// </summary>
                In_DayOfWeek,
                In_HourOfDay,
                In_IsCommercial,
                In_IsEducation,
                In_ProductName,
                In_ProductLine,
                /// <summary>
                /// Another bit array stored as text, like In_IsOnAcArray.
                /// </summary>
                In_IsUserActiveArray,

                // Model output data
                Out_Label,
                Out_Probabilities0,
                Out_Probabilities1,

                // CS Entry event data
                CsEnterReason_TimestampUtc,
                /// <summary>
                /// The CS entry fields are copied from the event that triggered the evaluation and
                /// are written under the same timestamp as the model inputs.
                /// </summary>
                CsEnterReason_Reason,
                CsEnterReason_LidOpenState,
                CsEnterReason_ExternalMonitorConnectedState,
                CsEnterReason_ScenarioInstanceIdV2,
                CsEnterReason_BootId,

                // Appended later for bookkeeping
                ModelEvaluationTime_ms,
                /// <summary>
                /// Stored as an OLE Automation date double, like CsEnterReason_TimestampUtc.
                /// </summary>
                ModelOutputProcessedTimestampUtc,
                ModelEvaluationType
            };

            // Eval analysis
            public enum EvalAnalysisDataKey
            {
                /// <summary>
                /// Analysis keys work like EvalDataKey: each value's integer feeds
                /// GuidExt.Instance, so reordering or removing a member changes the ids of analyses
                /// already stored.
                /// </summary>
                PredictionCreationTime = 0,
                PredictionScenarioInstanceIdV2,
                PredictionScenarioBootId,
                PredictedLabel,
                PredictedProbability0,
                ActualDidHibernateOrShutdown,
                MatchedCsExitEventFound,
                LabelAccuracy,
                ProbabilityAccuracy,
                AnalysisCreationTime,
                MatchedCsExitEventReason,
                MatchedRsEntryAndExitEventsFound,
                MatchedRsExitEventReason,
                ModelEvaluationType,
                DurationInUs,
                EnergyDrain,
                ScreenOffDurationInUs,
                SleepDurationInUs
            };


            /// <summary>
            /// Filled once by the constructor with one GUID per EvalDataKey. Every reader and
            /// writer in the manager looks ids up here, so indexing a key that was not added throws
            /// KeyNotFoundException.
            /// </summary>
            public Dictionary<EvalDataKey, Guid> evalGuidDict = new Dictionary<EvalDataKey, Guid>();

            /// <summary>
            /// Same as evalGuidDict, but for EvalAnalysisDataKey ids, which the analysis reader and
            /// writer use.
            /// </summary>
            public Dictionary<EvalAnalysisDataKey, Guid> evalAnalysisGuidDict = new Dictionary<EvalAnalysisDataKey, Guid>();


            /// <summary>
            /// Result of combining the parent id with MODEL_EVAL_META_DATA_BASE_GUID; each
            /// evaluation key's id is derived from it.
            /// </summary>
            Guid modelEvalMetaDataBaseGuid;

            Guid modelEvalAnalysisMetaDataBaseGuid;


            /// <summary>
            /// The ids depend only on parentId, the two base constants and each enum member's
            /// integer. Nothing time- or run-specific feeds them, which is what lets stored records
            /// be looked up again by recomputing their ids.
            /// </summary>
            public PredictiveHibernateModelDataGuids(System.Guid parentId)
            {
                modelEvalMetaDataBaseGuid = GuidExt.Xor(parentId, MODEL_EVAL_META_DATA_BASE_GUID);

                modelEvalAnalysisMetaDataBaseGuid = GuidExt.Xor(parentId, MODEL_EVAL_ANALYSIS_META_DATA_BASE_GUID);

                // Enum.GetValues lists members in ascending order of their integers.
                // Dictionary.Add throws ArgumentException if two members share a value, which
                // cannot happen while the values stay implicit and sequential.
                foreach (EvalDataKey key in Enum.GetValues(typeof(EvalDataKey)))
                {
                    // Within one base, the enum integer is the only thing that separates keys,
                    // e.g. In_IsPowerSourceAc uses 1 and Out_Label uses 17. Inserting a member in
                    // the middle therefore shifts every later key onto a different GUID.
                    evalGuidDict.Add(key, GuidExt.Instance(modelEvalMetaDataBaseGuid, (int)key));
                }

                foreach (EvalAnalysisDataKey key in Enum.GetValues(typeof(EvalAnalysisDataKey)))
                {
                    evalAnalysisGuidDict.Add(key, GuidExt.Instance(modelEvalAnalysisMetaDataBaseGuid, (int)key));
                }
            }


            /// <summary>
            /// Lists the seventeen In_ ids in enum order. The list is written by hand rather than
            /// filtered from the dictionary, so a new In_ key is left out until it is also added
            /// here.
            /// </summary>
            public List<Guid> EvalInputGuids()
            {
                return
                    new List<Guid>()
                    {
                        evalGuidDict[EvalDataKey.In_ScreenOffEnterReason],
                        evalGuidDict[EvalDataKey.In_IsPowerSourceAc],
                        evalGuidDict[EvalDataKey.In_IsOnAcArray],
                        evalGuidDict[EvalDataKey.In_IsAudioActive],
                        evalGuidDict[EvalDataKey.In_IsHibernateEnabled],
                        evalGuidDict[EvalDataKey.In_IsEnergySaverActive],
                        evalGuidDict[EvalDataKey.In_HibernateTimeoutSettingInSec],
                        evalGuidDict[EvalDataKey.In_HibernateBudgetPercentage],
                        evalGuidDict[EvalDataKey.In_EntryBatteryRemainingCapacity],
                        evalGuidDict[EvalDataKey.In_EntryBatteryFullCapacity],
                        evalGuidDict[EvalDataKey.In_DayOfWeek],
                        evalGuidDict[EvalDataKey.In_HourOfDay],
                        evalGuidDict[EvalDataKey.In_IsCommercial],
                        evalGuidDict[EvalDataKey.In_IsEducation],
                        evalGuidDict[EvalDataKey.In_ProductName],
                        evalGuidDict[EvalDataKey.In_ProductLine],
                        evalGuidDict[EvalDataKey.In_IsUserActiveArray]
                    };
            }

            /// <summary>
            /// The three Out_ ids in the order label, probability 0, probability 1.
            /// </summary>
            public List<Guid> EvalOutputGuids()
            {
                return
                    new List<Guid>()
                    {
                        evalGuidDict[EvalDataKey.Out_Label],
                        evalGuidDict[EvalDataKey.Out_Probabilities0],
                        evalGuidDict[EvalDataKey.Out_Probabilities1]
                    };
            }

            /// <summary>
            /// Every evaluation id. Dictionary enumeration order is not guaranteed by the API, so
            /// callers should not rely on it matching the enum order.
            /// </summary>
            public List<Guid> EvalAllGuids()
            {
                return evalGuidDict.Values.ToList();
            }

            /// <summary>
            /// Every analysis id, with the same ordering caveat as EvalAllGuids.
            /// </summary>
            public List<Guid> EvalAnalysisAllGuids()
            {
                return evalAnalysisGuidDict.Values.ToList();
            }
        };


        // Store the output of eval events
        public class EvaluationEventOutputData
        {
            /// <summary>
            /// Holds the subset of an evaluation that GetModelEvaluationEventOutputDataAtTimeStamp
            /// reads back: the evaluation type, the evaluation timestamp, the two CS entry ids and
            /// the model output.
            /// </summary>
            public PredictiveHibernateModelEvaluator.ModelEvaluationType modelEvaluationType { get; set; }

            /// <summary>
            /// Starts at DateTime.MinValue; the reader sets it to the marker timestamp it was asked
            /// for.
            /// </summary>
            public DateTime evalTimeStampUtc { get; set; } = DateTime.MinValue;

            public int csEnterReason_scenarioInstanceIdV2 { get; set; } = 0;

            public int csEnterReason_bootId { get; set; } = 0;

            /// <summary>
            /// Created eagerly because the reader assigns probabilities[0] and probabilities[1]
            /// directly, which only works if ModelOutput's constructor allocates that array with at
            /// least two slots.
            /// </summary>
            public PredictiveHibernateModel.ModelOutput modelOutputResult { get; set; } = new PredictiveHibernateModel.ModelOutput();
        };


        /// <summary>
        /// Stamped as ParentId on every record and metadata item built here, and the seed for every
        /// derived GUID.
        /// </summary>
        private Guid parentId;

        // For each parent, we create a set of unique DataGuids for various data props that we may need to track
        public PredictiveHibernateModelDataGuids modelDataGuids;

        // Used to write / consume data from LadybugCore
        private IStore dataStore;

        // SML version
        private readonly string smlsVersion;

        // Realtime state tracked
        // -- Current AC / DC state (updated at start of hibernate evaluation)
        public SYSTEM_POWER_CONDITION lastAcDcStatus = SYSTEM_POWER_CONDITION.PoDc;

        // -- Current model instance
        public PredictiveHibernateModel model;

        /// <summary>
        /// Raised by DataStoreCreated when a batch of created records holds at least one monitor
        /// status point. It carries no data, so handlers must query the store themselves, for
        /// example through GetScreenStatusAtTimeStamp.
        /// </summary>
        public event Action ScreenStatusUpdated;


        /// <summary>
        /// Builds the id set from parentId, reads the current AC/DC state once so lastAcDcStatus
        /// has a value before any power-source record arrives, and then subscribes to the store's
        /// Created event.
        /// </summary>
        public PredictiveHibernateDataManager(string smlsVersion, Guid parentId, IStore dataStore, PredictiveHibernateModel model)
        {
            this.parentId = parentId;
            this.dataStore = dataStore;
            this.model = model;

            this.smlsVersion = smlsVersion;

            modelDataGuids = new PredictiveHibernateModelDataGuids(parentId);

            // Queried from SystemSettings rather than the store, so the field holds the live state
            // even if the store has no power-source history yet.
            lastAcDcStatus = SystemSettings.GetCurrentAcDcStatus();

            // Subscribing last means DataStoreCreated cannot run before modelDataGuids and
            // lastAcDcStatus are set.
            dataStore.Created += DataStoreCreated;
        }


        /// <summary>
        /// Describes every id this manager writes under: one item per EvalDataKey, with Id and
        /// DataGuid both set to the derived GUID and UIName set to the enum name, followed by five
        /// fixed marker GUIDs. With the current enum that gives 29 + 5 = 34 items.
        /// </summary>
        public List<DataItemMeta> GenerateMetaData()
        {
            var dataItems = new List<DataItemMeta>();

            // Keying by enum name makes Add throw on a repeated name, so metadata generation fails
            // loudly instead of dropping an entry.
            var noDuplDict = new Dictionary<string, Guid>(); // verify we didn't swallow any of our enums

            foreach (var guid in modelDataGuids.evalGuidDict)
            {
                noDuplDict.Add(guid.Key.ToString(), guid.Value);
            }

            // Each item uses the same GUID for Id and DataGuid, which is the id the writers put on
            // DataPoint.Id.
            foreach (var item in noDuplDict)
            {
                var dataItemMeta =
                    new DataItemMeta
                    {
                        Id = item.Value,
                        ParentId = parentId,
                        DataGuid = item.Value,
                        UIName = item.Key.ToString(),
                    };

                dataItems.Add(dataItemMeta);
            }

            // The marker GUIDs are fixed constants, not derived from parentId, so they are the
            // same for every parent; only ParentId differs between parents' marker items.
            dataItems.Add(
                new DataItemMeta
                {
                    // Innapropriate use of DataGuid and Id to track creation of instances 
                    ParentId = parentId,
                    Id = PREDICTIVE_HIBERNATE_MODEL_EVALUATION_CREATION_MARKER_GUID,
                    DataGuid = PREDICTIVE_HIBERNATE_MODEL_EVALUATION_CREATION_MARKER_GUID,
                    UIName = "PredictiveHibernateModelEvaluationCreationMarker"
                });

            dataItems.Add(
                new DataItemMeta
                {
                    // Innapropriate use of DataGuid and Id to track creation of instances 
                    ParentId = parentId,
                    Id = PREDICTIVE_HIBERNATE_ANALYSIS_CREATION_MARKER_GUID,
                    DataGuid = PREDICTIVE_HIBERNATE_ANALYSIS_CREATION_MARKER_GUID,
                    UIName = "PredictiveHibernateModelAnalysisCreationMarker"
                });

            // Its records carry the time up to which evaluations were analyzed; see
            // GenerateModelEvaluationAnalysisDataPoints and GetLastEvaluationAnalyzedTime.
            dataItems.Add(
                new DataItemMeta
                {
                    // Bookkeepping GUID
                    ParentId = parentId,
                    Id = PREDICTIVE_HIBERNATE_LAST_EVALUATION_ANALYZED_MARKER_GUID,
                    DataGuid = PREDICTIVE_HIBERNATE_LAST_EVALUATION_ANALYZED_MARKER_GUID,
                    UIName = "PredictiveHibernateLastEvaluationAnalyzedMarker"
                });

            dataItems.Add(
                new DataItemMeta
                {
                    // Bookkeepping GUID
                    ParentId = parentId,
                    Id = PREDICTIVE_HIBERNATE_HIBERNATE_TIMEOUT_UPDATE_GUID,
                    DataGuid = PREDICTIVE_HIBERNATE_HIBERNATE_TIMEOUT_UPDATE_GUID,
                    UIName = "PredictiveHibernateHibernateTimeoutUpdate"
                });

            // Written by GenerateTelemetryPushDataPoints and read back by
            // GetLastTelemetryPushTime.
            dataItems.Add(
                new DataItemMeta
                {
                    // Telemetry push marker
                    ParentId = parentId,
                    Id = PREDICTIVE_HIBERNATE_TELEMETRY_PUSH_MARKER_GUID,
                    DataGuid = PREDICTIVE_HIBERNATE_TELEMETRY_PUSH_MARKER_GUID,
                    UIName = "PredictiveHibernateTelemetryPushMarker"
                });

            return dataItems;
        }


        // Record a model evaluation
        public IEnumerable<Record> GenerateModelEvaluationEventDataPoints(PredictiveHibernateModelEvaluator.ModelEvaluationEventData evalEvent)
        {
            // Builds one record per EvalDataKey, 29 in all, plus a closing marker, all stamped
            // with evalEvent.evalTimestampUtc. That shared timestamp is what
            // GetModelEvaluationEventDataAtTimestamp uses to collect the fields again. Records are
            // only returned here; the caller decides when to store them.
            List<Record> dataPoints = new List<Record>();

            // Input and output logs go here
            var dataPointsToRecord = new Dictionary<Guid, double>();
            // Numeric values go into DataPoint.Val and text values into DataPoint.Log. Both
            // dictionaries are keyed by GUID, so adding the same key twice throws
            // ArgumentException before any record is built.
            var logsToRecord = new Dictionary<Guid, string>();

            // Input data
            // --- Event data
            dataPointsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.CsEnterReason_TimestampUtc], evalEvent.csEnterReasonData.timestampUtc.ToOADate());
            dataPointsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.CsEnterReason_Reason], evalEvent.csEnterReasonData.Reason);
            dataPointsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.CsEnterReason_LidOpenState], Convert.ToDouble(evalEvent.csEnterReasonData.LidOpenState));
            dataPointsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.CsEnterReason_ExternalMonitorConnectedState], Convert.ToDouble(evalEvent.csEnterReasonData.ExternalMonitorConnectedState));
            // Ids are stored as doubles, which hold integers exactly up to 2^53; the readers cast
            // them back with int.
            dataPointsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.CsEnterReason_ScenarioInstanceIdV2], evalEvent.csEnterReasonData.ScenarioInstanceIdV2);
            dataPointsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.CsEnterReason_BootId], evalEvent.csEnterReasonData.BootId);
            // --- Inputs
            dataPointsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.ModelEvaluationTime_ms], evalEvent.modelEvaluationTime_ms);
            // The enum is stored by its integer. Readers cast it back, so renumbering
            // ModelEvaluationType changes the meaning of records already stored.
            dataPointsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.ModelEvaluationType], (double)evalEvent.modelEvaluationType);
            dataPointsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.ModelOutputProcessedTimestampUtc], evalEvent.outputProcessedTimestampUtc.ToOADate());
            // The ten scalar model inputs follow: four flags, four numeric settings or capacities,
            // and two more flags.
            dataPointsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_IsPowerSourceAc], Convert.ToDouble(evalEvent.modelEvalResults.input.isPowerSourceAc));
            dataPointsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_IsAudioActive], Convert.ToDouble(evalEvent.modelEvalResults.input.isAudioActive));
            dataPointsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_IsHibernateEnabled], Convert.ToDouble(evalEvent.modelEvalResults.input.isHibernateEnabled));
            dataPointsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_IsEnergySaverActive], Convert.ToDouble(evalEvent.modelEvalResults.input.isEnergySaverActive));
            dataPointsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_HibernateTimeoutSettingInSec], evalEvent.modelEvalResults.input.hibernateTimeoutSettingInSec);
            dataPointsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_HibernateBudgetPercentage], evalEvent.modelEvalResults.input.hibernateBudgetPercentage);
            dataPointsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_EntryBatteryRemainingCapacity], evalEvent.modelEvalResults.input.entryBatteryRemainingCapacity);
            dataPointsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_EntryBatteryFullCapacity], evalEvent.modelEvalResults.input.entryBatteryFullCapacity);
            dataPointsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_IsCommercial], Convert.ToDouble(evalEvent.modelEvalResults.input.isCommercial));
            dataPointsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_IsEducation], Convert.ToDouble(evalEvent.modelEvalResults.input.isEducation));

            // The two bit arrays are turned into text by Utility.BitArrayToString. The reader
            // parses them back using the length of a freshly constructed input's array, so that
            // length must be the same when writing and reading.
            logsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_IsOnAcArray], Utility.BitArrayToString(evalEvent.modelEvalResults.input.isOnAc));
            logsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_IsUserActiveArray], Utility.BitArrayToString(evalEvent.modelEvalResults.input.isUserActive));

            // Free-text inputs; DayOfWeek and HourOfDay are also parsed into numbers further down.
            logsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_ScreenOffEnterReason], evalEvent.modelEvalResults.input.screenOffEnterReason);
            logsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_DayOfWeek], evalEvent.modelEvalResults.input.dayOfWeek);
            logsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_HourOfDay], evalEvent.modelEvalResults.input.hourOfDay);
            logsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_ProductName], evalEvent.modelEvalResults.input.productName);
            logsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_ProductLine], evalEvent.modelEvalResults.input.productLine);

            // Output data
            dataPointsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.Out_Label], evalEvent.modelEvalResults.output.label);
            dataPointsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.Out_Probabilities0], evalEvent.modelEvalResults.output.probabilities[0]);
            dataPointsToRecord.Add(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.Out_Probabilities1], evalEvent.modelEvalResults.output.probabilities[1]);


            // One DataPoint per numeric entry, with Log left unset.
            foreach (KeyValuePair<Guid, double> entry in dataPointsToRecord)
            {
                var dataPoint =
                    new DataPoint
                    {
                        Id = entry.Key,
                        ParentId = parentId,
                        Val = entry.Value,
                        Timestamp = evalEvent.evalTimestampUtc
                    };

                dataPoints.Add(dataPoint);
            }

            // Text entries put their string in Log. Val is 0 unless the key is one of the parsable
            // ones checked below.
            foreach (KeyValuePair<Guid, string> entry in logsToRecord)
            {
                // Defaulting to 0 means every text record still has a numeric Val, even when the
                // text is not a number.
                double valueToAdd = 0;

                // try to parse double out
                if (!(
                    (
                        entry.Key == modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_ProductName])
                        || (entry.Key == modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_ProductLine])
                        || (entry.Key == modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_ScreenOffEnterReason])
                        || (entry.Key == modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_IsOnAcArray])
                        || (entry.Key == modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_IsUserActiveArray])
                        ))
                {
                    // Only DayOfWeek and HourOfDay get here, because the five excluded keys hold
                    // free text or bit strings. For example, HourOfDay "14" gives Val 14, while
                    // non-numeric text leaves Val at 0 and only traces a warning.
                    if (Int32.TryParse(entry.Value, out int intVal))
                    {
                        valueToAdd = intVal;
                    }
                    else
                    {
                        Trace.WriteLine("WARNING: PH - GenerateModelEvaluationDataPoints() Parse of string to int failed (continuing anyways): " + entry.Key.ToString());
                    }
                }

                var dataPoint =
                    new DataPoint
                    {
                        Id = entry.Key,
                        ParentId = parentId,
                        Log = entry.Value,
                        Val = valueToAdd,
                        Timestamp = evalEvent.evalTimestampUtc
                    };

                dataPoints.Add(dataPoint);
            }

            // If we we stored any events throw this marker event so we know to check
            if (dataPoints.Any())
            {
                // The marker is appended last and carries smlsVersion in Log. The evaluation
                // readers scan only this id to find evaluation timestamps, and they compare Log
                // with the current version when only current-version evaluations are wanted.
                var dataPoint =
                    new DataPoint
                    {
                        Id = PREDICTIVE_HIBERNATE_MODEL_EVALUATION_CREATION_MARKER_GUID,
                        ParentId = parentId,
                        Log = smlsVersion,
                        Timestamp = evalEvent.evalTimestampUtc
                    };

                dataPoints.Add(dataPoint);
            }

            return dataPoints;
        }


        // Record time of telemetry push
        public IEnumerable<Record> GenerateTelemetryPushDataPoints(DateTime pushTime)
        {
            // A single record at pushTime with Val 0. Only its timestamp carries meaning:
            // GetLastTelemetryPushTime reads the newest one under this marker id.
            List<Record> dataPoints = new List<Record>();

            var dataPoint =
                new DataPoint
                {
                    Id = PREDICTIVE_HIBERNATE_TELEMETRY_PUSH_MARKER_GUID,
                    ParentId = parentId,
                    Timestamp = pushTime,
                    Val = 0
                };

            dataPoints.Add(dataPoint);

            return dataPoints;
        }


        // Returns a BitArray of which timeWindows have values present [15 minutes increment each]
        // Expects the provided data ordered by timestamp
        // checkValue is the value to search for // defaultInitialValue is the default value at startTime
        public static BitArray WasValuePresentInTimeWindows(
                                                    List<DataPoint> orderedData,
                                                    int[] windowsToCheck,
                                                    double checkValue,
                                                    double defaultInitialValue,
                                                    DateTime currentTime,
                                                    bool invertCheck = false)
        {
            // Initialize all values to false
            var tempArray = new BitArray(windowsToCheck.Length);

            // Each entry of windowsToCheck is a count of 15-minute windows back from the window
            // that holds currentTime, and result bit i answers for windowsToCheck[i], so the
            // output has the same length and order as the input. orderedData must already be
            // sorted by Timestamp, and defaultInitialValue is the value assumed before the first
            // point. Offsets need not be sorted or distinct.
            double windowSizeInMins = 15;

            // get index of the beginning of the window with currentTime
            // Note: First window provided may be short (not a full 15 minutes) because currentTime may be in the 
            //       middle of a 15 minute window
            DateTime currentWindowStart = currentTime.AddMinutes(-(currentTime.Minute % windowSizeInMins));

            // iterate through the windows to check
            for (int windowIndex = 0; windowIndex < windowsToCheck.Length; windowIndex++)
            {
                // calculate the start time of the 'windowIndex'th 15 minute window prior to currentTime
                DateTime startTime = currentWindowStart.AddMinutes(-windowSizeInMins * windowsToCheck[windowIndex]);
                // Example: for currentTime 10:37, currentWindowStart is 10:30, since 37 % 15 = 7
                // minutes are removed and the seconds are left as they are. Offset 0 checks
                // 10:30–10:45, offset 1 checks 10:15–10:30, and offset 4 checks 09:30–09:45.
                // currentTime is passed on as well, because offset 0 reaches past it.
                DateTime endTime = startTime.AddMinutes(windowSizeInMins);

                // Finds the ratio of time during time window that the checkValue was present
                var valueForDuration = DataPointParsing.GetDataValueTimeRatioWithinPeriod(orderedData, checkValue, defaultInitialValue, startTime, endTime, currentTime);
                
                // If it's present, mark as true. Else mark false.
                if (invertCheck)
                {
                    // If value is true, it means that false was present
                    tempArray[windowIndex] = valueForDuration < 1;
                }
                else
                {
                    // In normal mode a bit is set when the result is above 0, meaning checkValue
                    // held for some part of the window. Inverted, a bit is set when the result is
                    // below 1, meaning checkValue did not hold for the whole window. So 0.4 sets
                    // the bit in both modes, 1.0 only in normal mode, and 0 only in inverted mode.
                    tempArray[windowIndex] = valueForDuration > 0;
                }
            }

            return tempArray;
        }


        /// <summary>
        /// Reads every stored AC/DC status point, sorts them by time as
        /// WasValuePresentInTimeWindows requires, and marks the windows in which PoAc held at any
        /// point. PoAc is also passed as the initial value, so time before the first recorded
        /// status counts as AC.
        /// </summary>
        public BitArray WasOnAcDuringTimeWindows(int[] isOnAcIndices, DateTime currentTime)
        {
            // Find all the changes in Ac/Dc statuses during each window, with default being true for Ac, 
            // then get a ratio of how many times it was Ac signal in ascending time order.
            var allPsuStatus = GetAllDataPoints(dataStore, RequestData.POWER_BROADCAST_ACDC_POWER_SOURCE_STATUS);

            // OrderBy is a stable sort, so points that share a timestamp keep the order in which
            // the store returned them.
            var orderedData = allPsuStatus.OrderBy<DataPoint, DateTime>(
                                                                    r => r.Timestamp).ToList();
            return PredictiveHibernateDataManager.WasValuePresentInTimeWindows(orderedData, isOnAcIndices, (double)SYSTEM_POWER_CONDITION.PoAc, (double)SYSTEM_POWER_CONDITION.PoAc, currentTime, false);
        }


        /// <summary>
        /// Same approach as WasOnAcDuringTimeWindows. UserPresent is both the value searched for
        /// and the initial state, so a window is marked when the user was present at any time
        /// within it, including before the first recorded presence change.
        /// </summary>
        public BitArray WasUserActiveDuringTimeWindows(int[] isUserActiveIndices, DateTime currentTime)
        {
            var globalUserPresence = GetAllDataPoints(dataStore, WindowsEventDataSource.POWER_BROADCAST_GLOBAL_USER_PRESENCE);

            var orderedData = globalUserPresence.OrderBy<DataPoint, DateTime>(r => r.Timestamp).ToList();
            return PredictiveHibernateDataManager.WasValuePresentInTimeWindows(orderedData, isUserActiveIndices, (double)Power.GlobalUserPresenceStates.UserPresent, (double)Power.GlobalUserPresenceStates.UserPresent, currentTime, false);
        }


        // Get the last marker timestamp we recorded for ourselves
        public DateTime GetLastModelEvaluationTimestamp()
        {
            // Newest timestamp under the evaluation creation marker, which is written once per
            // evaluation; DateTime.MinValue is the default handed to the lookup.
            return GetLatestDataStoreTimestamp(dataStore, DateTime.MinValue, PREDICTIVE_HIBERNATE_MODEL_EVALUATION_CREATION_MARKER_GUID);
        }


        public DateTime GetLastDataStoreCreationTimestamp()
        {
            // Reads a marker id defined by Worker rather than one this class writes.
            return GetLatestDataStoreTimestamp(dataStore, DateTime.MinValue, Worker.SMLS_DATASTORE_CREATION_MARKER_GUID);
        }


        // Get the last time we pushed telemetry for PH
        public DateTime GetLastTelemetryPushTime()
        {
            // Newest timestamp under the telemetry push marker, with the same DateTime.MinValue
            // default as the other marker lookups.
            return GetLatestDataStoreTimestamp(dataStore, DateTime.MinValue, PREDICTIVE_HIBERNATE_TELEMETRY_PUSH_MARKER_GUID);
        }


        // Get the last time we analyzed model evaluations
        public DateTime GetLastEvaluationAnalyzedTime()
        {
            // Newest timestamp of the bookkeeping marker written at the end of
            // GenerateModelEvaluationAnalysisDataPoints.
            return GetLatestDataStoreTimestamp(dataStore, DateTime.MinValue, PREDICTIVE_HIBERNATE_LAST_EVALUATION_ANALYZED_MARKER_GUID);
        }


        // Get used of the CS entry / exit events to drive evaluation and analysis
        public List<WindowsEventDataSource.CsExitReasonEventStoredData> GetCSExitEventStoredData(DateTime searchStart, DateTime searchEnd)
        {
            // Finds the CS exit reason points in the range, then rebuilds each event from separate
            // per-field ids at that exact timestamp. Events with any field missing come back null
            // and are dropped, so the result can be shorter than the number of reason points
            // found.
            var resultEvents = new List<WindowsEventDataSource.CsExitReasonEventStoredData>();
            var dataPoints = GetDataPointsWithinInterval(dataStore, searchStart, searchEnd, WindowsEventDataSource.CS_EXIT_REASON, invLimitAdj: false, exLimitAdj: true); // watch for dupl timestamps
            // Equal timestamps are not merged: two reason points at the same time give two
            // entries, both built from the first matching record of each field.
            var timestamps = dataPoints.Select(r => r.Timestamp).ToList();

            foreach (var timestamp in timestamps)
            {
                var entry = GetCSExitEventStoredDataAtTimeStamp(timestamp);

                if (entry != null)
                {
                    resultEvents.Add(entry);
                }
            }

            return resultEvents;
        }


        // Get used of the CS entry / exit events to drive evaluation and analysis
        public List<WindowsEventDataSource.CsEnterReasonEventStoredData> GetCSEntryEventStoredData(DateTime searchStart, DateTime searchEnd)
        {
            // Same scan as GetCSExitEventStoredData, for CS entry reason points and the three
            // entry fields.
            var resultEvents = new List<WindowsEventDataSource.CsEnterReasonEventStoredData>();
            var dataPoints = GetDataPointsWithinInterval(dataStore, searchStart, searchEnd, WindowsEventDataSource.CS_ENTRY_REASON, invLimitAdj: false, exLimitAdj: true);
            var timestamps = dataPoints.Select(r => r.Timestamp).ToList();

            foreach (var timestamp in timestamps)
            {
                var entry = GetCSEntryEventStoredDataAtTimeStamp(timestamp);

                if (entry != null)
                {
                    resultEvents.Add(entry);
                }
            }

            return resultEvents;
        }


        public WindowsEventDataSource.CsExitReasonEventStoredData GetCSExitEventStoredDataAtTimeStamp(DateTime timeStamp)
        {
            // Reads seven fields, each from its own id, and needs a record at exactly timeStamp
            // for every one. First throws InvalidOperationException when a field is absent, and a
            // record that is not a DataPoint makes the cast yield null so the Timestamp access
            // throws; the catch below handles both cases.
            WindowsEventDataSource.CsExitReasonEventStoredData entry = new WindowsEventDataSource.CsExitReasonEventStoredData();

            try
            {
                entry.timeStampUtc = timeStamp;
                // Val is a double, and casting it to int or long truncates toward zero, e.g. 3.9
                // becomes 3. When several records share the timestamp, the first one the store
                // yields is used.
                entry.Reason = (int)dataStore.Where(WindowsEventDataSource.CS_EXIT_REASON, r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                entry.ScenarioInstanceIdV2 = (long)dataStore.Where(WindowsEventDataSource.CS_EXIT_INSTANCE_ID_V2, r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                entry.BootId = (int)dataStore.Where(WindowsEventDataSource.CS_EXIT_BOOT_ID, r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                // Duration is redundant at this point
                entry.DurationInUs = (long)dataStore.Where(WindowsEventDataSource.CS_EXIT_DURATION_IN_US, r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                entry.EnergyDrain = (int)dataStore.Where(WindowsEventDataSource.CS_EXIT_ENERGY_DRAIN, r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                entry.ScreenOffDurationInUs = (long)dataStore.Where(WindowsEventDataSource.CS_EXIT_SCREEN_OFF_DURATION_IN_US, r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                entry.SleepDurationInUs = (long)dataStore.Where(WindowsEventDataSource.CS_EXIT_SLEEP_DURATION_IN_US, r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
            }
            catch (Exception e)
            {
                // Any failure makes the whole entry null rather than partly filled, so callers
                // only receive complete events.
                entry = null;
                Trace.WriteLine(e.ToString());
            }
            
            return entry;
        }


        public WindowsEventDataSource.CsEnterReasonEventStoredData GetCSEntryEventStoredDataAtTimeStamp(DateTime timeStamp)
        {
            // Same pattern as the exit reader, with three fields: reason, scenario instance id and
            // boot id.
            WindowsEventDataSource.CsEnterReasonEventStoredData entry = new WindowsEventDataSource.CsEnterReasonEventStoredData();

            try
            {
                entry.timeStampUtc = timeStamp; 
                entry.Reason = (int)dataStore.Where(WindowsEventDataSource.CS_ENTRY_REASON, r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                entry.ScenarioInstanceIdV2 = (long)dataStore.Where(WindowsEventDataSource.CS_ENTRY_INSTANCE_ID_V2, r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                entry.BootId = (int)dataStore.Where(WindowsEventDataSource.CS_ENTRY_BOOT_ID, r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
            }
            catch (Exception e)
            {
                entry = null;
                Trace.WriteLine(e.ToString());
            }

            return entry;
        }


        // Create a new EvaluationEventOutputData with the closest evaluation output data preceding the provided timestamp
        public EvaluationEventOutputData GetModelEvaluationEventOutputPriorOrEqualToTime(DateTime timeStamp)
        {
            // Returns null when no evaluation marker exists at or before timeStamp, or when the
            // evaluation at that marker cannot be read completely.
            PredictiveHibernateDataManager.EvaluationEventOutputData outputData = null;

            // Searching by the marker id rather than a field id finds the nearest whole
            // evaluation; all of its fields share this marker's timestamp.
            var closestEvalMarkerDatapoint = DataPointParsing.GetDataPointPriorOrEqualToTime(dataStore, timeStamp, PREDICTIVE_HIBERNATE_MODEL_EVALUATION_CREATION_MARKER_GUID);

            if (closestEvalMarkerDatapoint != null)
            {
                outputData = GetModelEvaluationEventOutputDataAtTimeStamp(closestEvalMarkerDatapoint.Timestamp);
            }

            return outputData;
        }


        // Get a list of model evaluation output - specifying whether the search should be restricted between 2 timestamps, and whether we should return all instances, or only those created by the current model version
        public List<EvaluationEventOutputData> GetModelEvaluationEventOutputData(DateTime searchStart, DateTime searchEnd, bool getCurrentVersionOnly)
        {
            // Collects marker timestamps in the range and reads the output subset at each one.
            // With getCurrentVersionOnly, only markers whose Log equals this instance's
            // smlsVersion are used, so evaluations written under another version string are
            // skipped.
            var resultData = new List<EvaluationEventOutputData>();

            var dataPoints = GetDataPointsWithinInterval(dataStore, searchStart, searchEnd, PREDICTIVE_HIBERNATE_MODEL_EVALUATION_CREATION_MARKER_GUID, invLimitAdj: false, exLimitAdj: true);

            List<DateTime> timestamps = new List<DateTime>();

            if (getCurrentVersionOnly)
            {
                // Markers with a different version string, or with no Log at all, fail this string
                // comparison and are skipped.
                timestamps = dataPoints.Where(r => r.Log == smlsVersion).Select(r => r.Timestamp).ToList();
            }
            else
            {
                timestamps = dataPoints.Select(r => r.Timestamp).ToList();
            }

            foreach (var timestamp in timestamps)
            {
                // Evaluations that cannot be read completely return null and are dropped instead
                // of failing the whole list.
                var entry = GetModelEvaluationEventOutputDataAtTimeStamp(timestamp);

                if (entry != null)
                {
                    resultData.Add(entry);
                }
            }

            return resultData;
        }


        // Get a list of model evaluation events
        public List<PredictiveHibernateModelEvaluator.ModelEvaluationEventData> GetModelEvaluationEventData(DateTime searchStart, DateTime searchEnd, bool getCurrentVersionOnly)
        {
            // Same marker scan and version filter as GetModelEvaluationEventOutputData, but each
            // timestamp is rebuilt as a full evaluation, with inputs and CS entry data, costing
            // one store query per field.
            var resultData = new List<PredictiveHibernateModelEvaluator.ModelEvaluationEventData>();

            var dataPoints = GetDataPointsWithinInterval(dataStore, searchStart, searchEnd, PREDICTIVE_HIBERNATE_MODEL_EVALUATION_CREATION_MARKER_GUID, invLimitAdj: false, exLimitAdj: true);

            List<DateTime> timestamps = new List<DateTime>();

            if (getCurrentVersionOnly)
            {
                timestamps = dataPoints.Where(r => r.Log == smlsVersion).Select(r => r.Timestamp).ToList();
            }
            else
            {
                timestamps = dataPoints.Select(r => r.Timestamp).ToList();
            }

            foreach (var timestamp in timestamps)
            {
                var entry = GetModelEvaluationEventDataAtTimestamp(timestamp);

                if (entry != null)
                {
                    resultData.Add(entry);
                }
            }

            return resultData;
        }


        // Get the model output result at a specific timestamp
        public EvaluationEventOutputData GetModelEvaluationEventOutputDataAtTimeStamp(DateTime timeStamp)
        {
            // Reads six fields at timeStamp. It is called with a marker timestamp, which equals
            // the timestamp of every field written for the same evaluation.
            EvaluationEventOutputData resultData = new EvaluationEventOutputData();

            try
            {
                resultData.evalTimeStampUtc = timeStamp; 

                // CS Entry timestamp not used for analysis yet
                resultData.csEnterReason_scenarioInstanceIdV2 = (int)dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.CsEnterReason_ScenarioInstanceIdV2], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                resultData.csEnterReason_bootId = (int)dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.CsEnterReason_BootId], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                // The type is stored as a double, so it goes through int before the enum cast; a
                // fractional value would be truncated.
                resultData.modelEvaluationType = (PredictiveHibernateModelEvaluator.ModelEvaluationType)(int)dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.ModelEvaluationType], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                resultData.modelOutputResult.label = (long)dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.Out_Label], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                // Val is narrowed from double to float for the probability slots.
                resultData.modelOutputResult.probabilities[0] = (float)dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.Out_Probabilities0], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                resultData.modelOutputResult.probabilities[1] = (float)dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.Out_Probabilities1], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
            }
            catch (Exception e)
            {
                // A missing or unreadable field discards the whole result, as in the other
                // readers.
                resultData = null;
                Trace.WriteLine(e.ToString());
            }

            return resultData;
        }


        // Get the model eval event at a specific timestamp
        public PredictiveHibernateModelEvaluator.ModelEvaluationEventData GetModelEvaluationEventDataAtTimestamp(DateTime timeStamp)
        {
            // Rebuilds a full ModelEvaluationEventData by querying each of the 29 field ids at
            // timeStamp. This inverts GenerateModelEvaluationEventDataPoints field for field.
            PredictiveHibernateModelEvaluator.ModelEvaluationEventData resultData = new PredictiveHibernateModelEvaluator.ModelEvaluationEventData();

            resultData.evalTimestampUtc = timeStamp;

            try
            {
                /* Input */
                resultData.modelEvalResults.input.isPowerSourceAc = Convert.ToBoolean(dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_IsPowerSourceAc], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val);
                resultData.modelEvalResults.input.isAudioActive = Convert.ToBoolean(dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_IsAudioActive], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val);
                resultData.modelEvalResults.input.isHibernateEnabled = Convert.ToBoolean(dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_IsHibernateEnabled], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val);
                resultData.modelEvalResults.input.isEnergySaverActive = Convert.ToBoolean(dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_IsEnergySaverActive], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val);
                // Numeric settings and capacities come back through long casts. Whole numbers up
                // to 2^53 round-trip unchanged.
                resultData.modelEvalResults.input.hibernateTimeoutSettingInSec = (long)dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_HibernateTimeoutSettingInSec], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                resultData.modelEvalResults.input.hibernateBudgetPercentage = (long)dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_HibernateBudgetPercentage], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                resultData.modelEvalResults.input.entryBatteryRemainingCapacity = (long)dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_EntryBatteryRemainingCapacity], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                resultData.modelEvalResults.input.entryBatteryFullCapacity = (long)dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_EntryBatteryFullCapacity], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                resultData.modelEvalResults.input.isCommercial = Convert.ToBoolean(dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_IsCommercial], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val);
                resultData.modelEvalResults.input.isEducation = Convert.ToBoolean(dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_IsEducation], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val);

                // The target length comes from the array already on the freshly constructed input,
                // so the stored text is parsed to the length that type defines, not the length the
                // text implies.
                resultData.modelEvalResults.input.isOnAc = Utility.StringToBitArray(
                                                                                    dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_IsOnAcArray], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Log
                                                                                    ,resultData.modelEvalResults.input.isOnAc.Length);

                resultData.modelEvalResults.input.isUserActive = Utility.StringToBitArray(
                                                                                        dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_IsUserActiveArray], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Log
                                                                                        ,resultData.modelEvalResults.input.isUserActive.Length);
                // Text inputs are read from Log, where the writer put them; Val is not used for
                // these.
                resultData.modelEvalResults.input.screenOffEnterReason = dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_ScreenOffEnterReason], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Log;
                resultData.modelEvalResults.input.dayOfWeek = dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_DayOfWeek], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Log;
                resultData.modelEvalResults.input.hourOfDay = dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_HourOfDay], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Log;
                resultData.modelEvalResults.input.productName = dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_ProductName], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Log;
                resultData.modelEvalResults.input.productLine = dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.In_ProductLine], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Log;

                /* Output */
                resultData.modelEvalResults.output.label = (long)dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.Out_Label], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                resultData.modelEvalResults.output.probabilities[0] = (float)dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.Out_Probabilities0], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                resultData.modelEvalResults.output.probabilities[1] = (float)dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.Out_Probabilities1], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;

                /* CS Entry */
                resultData.csEnterReasonData.timestampUtc = DateTime.FromOADate(dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.CsEnterReason_TimestampUtc], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val);
                resultData.csEnterReasonData.Reason = (int)dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.CsEnterReason_Reason], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                // Reuses the screen-off reason text read above instead of making another query, so
                // that input must be read before this line.
                resultData.csEnterReasonData.ReasonString = resultData.modelEvalResults.input.screenOffEnterReason; // used for debug purposes
                resultData.csEnterReasonData.LidOpenState = Convert.ToBoolean(dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.CsEnterReason_LidOpenState], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val);
                resultData.csEnterReasonData.ExternalMonitorConnectedState = Convert.ToBoolean(dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.CsEnterReason_ExternalMonitorConnectedState], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val);
                // Battery capacities are not stored with the CS entry fields. They are copied from
                // the input values read above and narrowed from long to int.
                resultData.csEnterReasonData.BatteryRemainingCapacityOnEnter = (int)resultData.modelEvalResults.input.entryBatteryRemainingCapacity;
                resultData.csEnterReasonData.BatteryFullChargeCapacityOnEnter = (int)resultData.modelEvalResults.input.entryBatteryFullCapacity;
                // The CS entry ids are read as int, matching how the output-only reader reads the
                // same two ids.
                resultData.csEnterReasonData.ScenarioInstanceIdV2 = (int)dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.CsEnterReason_ScenarioInstanceIdV2], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                resultData.csEnterReasonData.BootId = (int)dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.CsEnterReason_BootId], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;

                /* Eval event meta data */
                resultData.modelEvaluationTime_ms = (int)dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.ModelEvaluationTime_ms], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                resultData.modelEvaluationType = (PredictiveHibernateModelEvaluator.ModelEvaluationType)(int)dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.ModelEvaluationType], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                // The processed timestamp is decoded from its OA date double, like the CS entry
                // timestamp.
                resultData.outputProcessedTimestampUtc = DateTime.FromOADate(dataStore.Where(modelDataGuids.evalGuidDict[PredictiveHibernateModelDataGuids.EvalDataKey.ModelOutputProcessedTimestampUtc], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val);
            }
            catch (Exception e)
            {
                // Any missing field discards the whole evaluation, so GetModelEvaluationEventData
                // lists only evaluations that can be read completely.
                resultData = null;
                Trace.WriteLine(e.ToString());
            }

            return resultData;
        }


        /// <summary>
        /// For each analysis, writes all 18 EvalAnalysisDataKey values plus a creation marker
        /// carrying smlsVersion, all at analysis.analysisCreationTime, then one bookkeeping marker
        /// at lastEvaluationAnalyzedTime. Two analyses give 2 × 19 + 1 = 39 records. An empty list
        /// gives just the bookkeeping marker, so that marker is written even when nothing was
        /// analyzed.
        /// </summary>
        public IEnumerable<Record> GenerateModelEvaluationAnalysisDataPoints(List<PredictiveHibernateEvaluationAnalyzer.EvaluationAnalysisData> analyses, DateTime lastEvaluationAnalyzedTime)
        {
            List<Record> dataPoints = new List<Record>();

            foreach (var analysis in analyses)
            {
                // A fresh dictionary per analysis keeps values apart within the loop. Every
                // analysis writes the same 18 ids, so analyses sharing an analysisCreationTime
                // cannot be told apart when read back by timestamp.
                var dataPointsToRecord = new Dictionary<Guid, double>();

                // Times use the same OA date encoding as evaluation records, and the reader
                // restores them with DateTime.FromOADate.
                dataPointsToRecord.Add(modelDataGuids.evalAnalysisGuidDict[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.AnalysisCreationTime], analysis.analysisCreationTime.ToOADate());
                dataPointsToRecord.Add(modelDataGuids.evalAnalysisGuidDict[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.PredictionCreationTime], analysis.predictionCreationTime.ToOADate());
                dataPointsToRecord.Add(modelDataGuids.evalAnalysisGuidDict[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.PredictionScenarioInstanceIdV2], analysis.predictionScenarioInstanceIdV2);
                dataPointsToRecord.Add(modelDataGuids.evalAnalysisGuidDict[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.PredictionScenarioBootId], analysis.predictionScenarioBootId);
                dataPointsToRecord.Add(modelDataGuids.evalAnalysisGuidDict[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.PredictedLabel], analysis.predictedLabel);
                dataPointsToRecord.Add(modelDataGuids.evalAnalysisGuidDict[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.PredictedProbability0], analysis.predictedProbability0);
                // Booleans become 1.0 or 0.0, and enum-like reasons and the evaluation type are
                // stored by their integer values.
                dataPointsToRecord.Add(modelDataGuids.evalAnalysisGuidDict[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.MatchedCsExitEventFound], Convert.ToDouble(analysis.matchedCsExitEventFound));
                dataPointsToRecord.Add(modelDataGuids.evalAnalysisGuidDict[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.MatchedCsExitEventReason], (double)analysis.matchedCsExitEventReason);
                dataPointsToRecord.Add(modelDataGuids.evalAnalysisGuidDict[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.ActualDidHibernateOrShutdown], Convert.ToDouble(analysis.actualDidHibernateOrShutdown));
                dataPointsToRecord.Add(modelDataGuids.evalAnalysisGuidDict[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.MatchedRsEntryAndExitEventsFound], Convert.ToDouble(analysis.matchedRsEntryAndExitEventsFound));
                dataPointsToRecord.Add(modelDataGuids.evalAnalysisGuidDict[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.MatchedRsExitEventReason], (double)analysis.matchedRsExitEventReason);
                dataPointsToRecord.Add(modelDataGuids.evalAnalysisGuidDict[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.LabelAccuracy], analysis.labelAccuracy);
                dataPointsToRecord.Add(modelDataGuids.evalAnalysisGuidDict[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.ProbabilityAccuracy], analysis.probabilityAccuracy);
                dataPointsToRecord.Add(modelDataGuids.evalAnalysisGuidDict[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.ModelEvaluationType], (double)analysis.modelEvaluationType);
                dataPointsToRecord.Add(modelDataGuids.evalAnalysisGuidDict[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.DurationInUs], analysis.durationInUs);
                dataPointsToRecord.Add(modelDataGuids.evalAnalysisGuidDict[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.EnergyDrain], analysis.energyDrain);
                dataPointsToRecord.Add(modelDataGuids.evalAnalysisGuidDict[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.ScreenOffDurationInUs], analysis.screenOffDurationInUs);
                dataPointsToRecord.Add(modelDataGuids.evalAnalysisGuidDict[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.SleepDurationInUs], analysis.sleepDurationInUs);

                foreach (KeyValuePair<Guid, double> entry in dataPointsToRecord)
                {
                    // Every value record uses the analysis creation time, which is the key the
                    // analysis reader looks up by.
                    var dataPoint =
                        new DataPoint
                        {
                            Id = entry.Key,
                            ParentId = parentId,
                            Val = entry.Value,
                            Timestamp = analysis.analysisCreationTime
                        };

                    dataPoints.Add(dataPoint);
                }

                // GetModelEvaluationAnalysisEventData scans this marker id to find analysis
                // timestamps and compares its Log with smlsVersion for the current-version filter.
                var markerDataPoint =
                    new DataPoint
                    {
                        Id = PREDICTIVE_HIBERNATE_ANALYSIS_CREATION_MARKER_GUID,
                        ParentId = parentId,
                        Log = smlsVersion,
                        Timestamp = analysis.analysisCreationTime
                    };

                dataPoints.Add(markerDataPoint);
            }

            // Val is a fixed 0; the Timestamp is the bookkeeping value that
            // GetLastEvaluationAnalyzedTime reads back.
            var lastEvalAnalyzedMarker = new DataPoint
            {
                // specially treated bookeeping GUID
                Id = PREDICTIVE_HIBERNATE_LAST_EVALUATION_ANALYZED_MARKER_GUID,
                ParentId = parentId,
                Val = 0,
                Timestamp = lastEvaluationAnalyzedTime
            };

            dataPoints.Add(lastEvalAnalyzedMarker);

            return dataPoints;
        }


        // Get a list of model evaluation analysis events - specifying whether the search should be restricted between 2 timestamps, and whether we should return all instances, or only those created by the current model version
        public List<PredictiveHibernateEvaluationAnalyzer.EvaluationAnalysisData> GetModelEvaluationAnalysisEventData(DateTime searchStart, DateTime searchEnd, bool getCurrentVersionOnly)
        {
            // Mirrors GetModelEvaluationEventData for analyses: marker timestamps in the range,
            // the optional version filter, then one reader call per timestamp, dropping null
            // results.
            var resultData = new List<PredictiveHibernateEvaluationAnalyzer.EvaluationAnalysisData>();

            var dataPoints = GetDataPointsWithinInterval(dataStore, searchStart, searchEnd, PREDICTIVE_HIBERNATE_ANALYSIS_CREATION_MARKER_GUID, invLimitAdj: false, exLimitAdj: true);

            List<DateTime> timestamps = new List<DateTime>();

            if (getCurrentVersionOnly)
            {
                timestamps = dataPoints.Where(r => r.Log == smlsVersion).Select(r => r.Timestamp).ToList();
            }
            else
            {
                timestamps = dataPoints.Select(r => r.Timestamp).ToList();
            }

            foreach (var timestamp in timestamps)
            {
                var entry = GetModelEvaluationAnalysisEventDataAtTimeStamp(timestamp);

                if (entry != null)
                {
                    resultData.Add(entry);
                }
            }

            return resultData;
        }


        // Get the model eval analysis event at a specific timestamp
        public PredictiveHibernateEvaluationAnalyzer.EvaluationAnalysisData GetModelEvaluationAnalysisEventDataAtTimeStamp(DateTime timeStamp)
        {
            // Checks for a PredictionCreationTime record at timeStamp first. If there is none, the
            // default-constructed object is returned as it is, not null, so callers' null checks
            // keep it with default field values.
            PredictiveHibernateEvaluationAnalyzer.EvaluationAnalysisData resultData = new PredictiveHibernateEvaluationAnalyzer.EvaluationAnalysisData();

            var evalAnalysisMetaData = modelDataGuids.evalAnalysisGuidDict;

            // FirstOrDefault returns null instead of throwing, which is why this check can run
            // outside the try.
            var result = dataStore.Where(evalAnalysisMetaData[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.PredictionCreationTime], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).FirstOrDefault();

            if (result != null)
            {
                try
                {
                    // analysisCreationTime is taken from the lookup timestamp, since the writer
                    // used that value as every field's timestamp rather than storing it as data.
                    resultData.analysisCreationTime = timeStamp;
                    resultData.predictionCreationTime = DateTime.FromOADate(dataStore.Where(evalAnalysisMetaData[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.PredictionCreationTime], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val);
                    resultData.predictionScenarioInstanceIdV2 = (int)dataStore.Where(evalAnalysisMetaData[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.PredictionScenarioInstanceIdV2], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                    resultData.predictionScenarioBootId = (int)dataStore.Where(evalAnalysisMetaData[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.PredictionScenarioBootId], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                    // The label and probability keep the stored double; nothing is narrowed here,
                    // unlike in the evaluation readers.
                    resultData.predictedLabel = dataStore.Where(evalAnalysisMetaData[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.PredictedLabel], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                    resultData.predictedProbability0 = dataStore.Where(evalAnalysisMetaData[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.PredictedProbability0], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                    resultData.matchedCsExitEventFound = Convert.ToBoolean(dataStore.Where(evalAnalysisMetaData[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.MatchedCsExitEventFound], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val);
                    // Reason codes and the evaluation type go through int, truncating any
                    // fractional part.
                    resultData.matchedCsExitEventReason = (int)dataStore.Where(evalAnalysisMetaData[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.MatchedCsExitEventReason], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                    resultData.actualDidHibernateOrShutdown = Convert.ToBoolean(dataStore.Where(evalAnalysisMetaData[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.ActualDidHibernateOrShutdown], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val);
                    resultData.matchedRsEntryAndExitEventsFound = Convert.ToBoolean(dataStore.Where(evalAnalysisMetaData[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.MatchedRsEntryAndExitEventsFound], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val);
                    resultData.matchedRsExitEventReason = (int)dataStore.Where(evalAnalysisMetaData[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.MatchedRsExitEventReason], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                    resultData.labelAccuracy = dataStore.Where(evalAnalysisMetaData[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.LabelAccuracy], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                    resultData.probabilityAccuracy = dataStore.Where(evalAnalysisMetaData[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.ProbabilityAccuracy], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                    resultData.modelEvaluationType = (PredictiveHibernateModelEvaluator.ModelEvaluationType)(int)dataStore.Where(evalAnalysisMetaData[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.ModelEvaluationType], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                    resultData.durationInUs = dataStore.Where(evalAnalysisMetaData[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.DurationInUs], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                    // energyDrain is cast to int, while the duration fields keep the stored
                    // double.
                    resultData.energyDrain = (int)dataStore.Where(evalAnalysisMetaData[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.EnergyDrain], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                    resultData.screenOffDurationInUs = dataStore.Where(evalAnalysisMetaData[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.ScreenOffDurationInUs], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                    resultData.sleepDurationInUs = dataStore.Where(evalAnalysisMetaData[PredictiveHibernateModelDataGuids.EvalAnalysisDataKey.SleepDurationInUs], r => (r as DataPoint).Timestamp == timeStamp).Select(r => r as DataPoint).First().Val;
                }
                catch (Exception e)
                {
                    // Once the first field has been found, a later missing field turns the result
                    // into null.
                    resultData = null;
                    Trace.WriteLine(e.ToString());
                }
            }

            return resultData;
        }


        // Get the last psu status at a particular timestamp
        public double GetPsuStatusAtTimeStamp(DateTime timeStamp)
        {
            // Value of the last AC/DC status point at or before timeStamp.
            // PredictiveHibernateModel.DefaultAcDcStatus is passed to the lookup as the default.
            return DataPointParsing.GetDataPointValuePriorOrEqualToTime(dataStore, timeStamp, (int)PredictiveHibernateModel.DefaultAcDcStatus, RequestData.POWER_BROADCAST_ACDC_POWER_SOURCE_STATUS);
        }


        // Get the last Monitor status at a particular timestamp
        public double GetScreenStatusAtTimeStamp(DateTime timeStamp)
        {
            // Same lookup as GetPsuStatusAtTimeStamp, for monitor status, with
            // PredictiveHibernateModel.DefaultMonitorStatus passed as the default.
            return DataPointParsing.GetDataPointValuePriorOrEqualToTime(dataStore, timeStamp, (int)PredictiveHibernateModel.DefaultMonitorStatus, RequestData.POWER_BROADCAST_MONITOR_STATUS);
        }


        // Get all PSU statuses
        public List<DataPoint> GetAllPsuStatuses()
        {
            // Every stored AC/DC status point, in whatever order DataPointParsing returns them;
            // WasOnAcDuringTimeWindows sorts its own copy.
            return DataPointParsing.GetAllDataPoints(dataStore, RequestData.POWER_BROADCAST_ACDC_POWER_SOURCE_STATUS);
        }


        // Get all Monitor statuses
        public List<DataPoint> GetAllScreenStatuses()
        {
            // Every stored monitor status point, unsorted here as well.
            return DataPointParsing.GetAllDataPoints(dataStore, RequestData.POWER_BROADCAST_MONITOR_STATUS);
        }


        // Get all PSU statuses
        public List<DataPoint> GetPsuStatusesWithinSpan(DateTime startTime, DateTime endTime)
        {
            // Both flags are true for these span lookups, while the marker scans above pass false
            // for the first one.
            return DataPointParsing.GetDataPointsWithinInterval(dataStore, startTime, endTime, RequestData.POWER_BROADCAST_ACDC_POWER_SOURCE_STATUS, true, true);
        }


        // Get all Scrren statuses
        public List<DataPoint> GetScreenStatusesWithinSpan(DateTime startTime, DateTime endTime)
        {
            return DataPointParsing.GetDataPointsWithinInterval(dataStore, startTime, endTime, RequestData.POWER_BROADCAST_MONITOR_STATUS, true, true);
        }


        public List<DataPoint> GetSuspendResumeStatusesWithinSpan(DateTime startTime, DateTime endTime)
        {
            // Suspend/resume points in the span, fetched with the same flags as the other span
            // getters.
            return DataPointParsing.GetDataPointsWithinInterval(dataStore, startTime, endTime, WindowsEventDataSource.POWER_BROADCAST_APM_SUSPEND_RESUME, true, true);
        }


        // Cache out datums
        public void DataStoreCreated(IEnumerable<Record> records)
        {
            // Handles each batch the store reports as created. It filters the batch by id, raises
            // ScreenStatusUpdated for monitor status points and updates lastAcDcStatus from
            // power-source points; records that are not DataPoints fail the is check and are
            // skipped.
            var screenStatuses = records.Where(r => r is DataPoint && r.Id == RequestData.POWER_BROADCAST_MONITOR_STATUS).Select(r => r as DataPoint).ToList();
            // Only the newest power-source point in the batch sets lastAcDcStatus, with its Val
            // cast through int. OrderByDescending is a stable sort, so among points sharing the
            // newest timestamp the one appearing first in the batch wins.
            var psuStatuses = records.Where(r => r is DataPoint && r.Id == RequestData.POWER_BROADCAST_ACDC_POWER_SOURCE_STATUS).Select(r => r as DataPoint).ToList();

            // Notify of screen status updates
            if (screenStatuses.Any())
            {
                // ?.Invoke does nothing when no handler is attached. The event fires once per
                // batch, however many monitor points the batch holds.
                ScreenStatusUpdated?.Invoke();
            }
            
            // Update latest Acdc Status
            if (psuStatuses.Any())
            {
                // In case multiple datapoints at same timestamp - they always set different value
                lastAcDcStatus = (SYSTEM_POWER_CONDITION)(int)psuStatuses.OrderByDescending(r => r.Timestamp).First().Val;
            }
        }
    }
}
