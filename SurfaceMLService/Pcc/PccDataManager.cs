/*
 * Maps a set of prediction models, told apart by hour offset, onto a record store. For every model
 * it derives a Guid for each input, output and analysis value, publishes metadata for those Guids,
 * turns evaluation results and analyses into timestamped DataPoint records, and rebuilds results
 * from the store. Writes and reads are joined by timestamp: all records of one evaluation or
 * analysis share a timestamp with a marker point whose Log holds the service version. Range
 * queries search those markers first, then fetch each value by an exact timestamp match. The
 * constructor builds one Guid set per model and subscribes to the store's Created event, which
 * raises the PSU and screen status events.
 */
using LadybugCore.Model;
using LadybugCore.Interfaces;
using SurfaceMLService.Utilities;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using LadybugCore.Utilities;

namespace SurfaceMLService.Pcc
{
    /// <summary>
    /// Holds no records of its own. Every value lives in the IStore given to the constructor, and
    /// this class only knows which Guid each value is stored under and how to convert it to and
    /// from a DataPoint.
    /// </summary>
    public class PccDataManager
    {
        //Metadata GUIDs
        public static readonly Guid PCC_MODEL_EVALUATION_CREATION_MARKER_GUID = new Guid("9BF4056E-8DFB-4BA1-B717-804C1CB3AC11");
        /// <summary>
        /// Unlike the per-model ids, these fixed ids do not depend on parentId or any model offset.
        /// Each one is registered once in GenerateMetaData.
        /// </summary>
        public static readonly Guid PCC_ANALYSIS_CREATION_MARKER_GUID = new Guid("2A0E27A1-D6A3-47F6-8C64-C03D1050685B");
        /// <summary>
        /// Written once per GenerateModelEvaluationAnalysisDataPoints call with Val 0. Only its
        /// timestamp carries meaning, and GetLastEvaluationAnalyzedTime reads it back.
        /// </summary>
        public static readonly Guid PCC_LAST_EVALUATION_ANALYZED_MARKER_GUID = new Guid("2782FA90-19DB-4720-8608-8514C36122B3");
        /// <summary>
        /// Holds status values written by GenerateBatteryProtectionStatusDataPoint and read back by
        /// GetBatProtectionStatusAtTimeStamp and GetBatProtectionStatusDataWithinSpan.
        /// </summary>
        public static readonly Guid PCC_BAT_PROTECTION_STATUS_GUID = new Guid("190553A8-0422-415A-B396-CC750DE46847");
        /// <summary>
        /// Holds the values written by GeneratePredictionsSentToFirmwareDataPoint; the
        /// prior-or-equal and span getters near the end read them back.
        /// </summary>
        public static readonly Guid PCC_FW_PREDICTIONS_SENT_GUID = new Guid("12EB9E5E-1A45-46B9-B8BA-74A4A47F9628");
        /// <summary>
        /// Like the last-analyzed marker, this id is written with Val 0 and is read only through
        /// its timestamps.
        /// </summary>
        public static readonly Guid PCC_TELEMETRY_PUSH_MARKER_GUID = new Guid("6B55823C-C83D-4687-8BFE-C0A321010FEB");

        /// <summary>
        /// Derives the Guids for one model's values. Each key gets a Guid from a base made by
        /// combining parentId with a fixed constant, then from an instance number that mixes the
        /// hour offset with the key's enum value. The only inputs are parentId, the offset and the
        /// key.
        /// </summary>
        public class PccModelDataGuids
        {
            //PccModelDataGuids Constants
            public static readonly Guid MODEL_EVAL_META_DATA_BASE_GUID = new Guid("455BDF7B-9EA1-4F61-86CF-2D369DBE9502");
            /// <summary>
            /// A separate base for analysis values. Analysis instance numbers reuse the same
            /// numeric range as evaluation ones, but they are applied to a different starting Guid.
            /// </summary>
            public static readonly Guid MODEL_EVAL_ANALYSIS_META_DATA_BASE_GUID = new Guid("2B03D975-FD71-4B5F-B394-68CCD5158A54");
            /// <summary>
            /// Instance number = multiplier × offset + key value. EvalDataKey has 20 members (0 to
            /// 19), so offset 1 uses 100 to 119 and offset 2 uses 200 to 219, with no overlap. An
            /// enum with more than 100 members would spill into the next offset's block.
            /// </summary>
            private const int modelEvalMetaDataGuidInstanceMultiplier = 100;
            /// <summary>
            /// Same block size for analysis keys. EvalAnalysisDataKey has 8 members, so offset 3
            /// uses instances 300 to 307.
            /// </summary>
            private const int modelEvalAnalysisMetaDataGuidInstanceMultiplier = 100;
            /// <summary>
            /// Member order is part of the storage format. Each member's integer value goes into
            /// its Guid, so inserting or reordering members changes the Guid of every later key,
            /// and data written under the old Guids would no longer be found. Member names,
            /// suffixed with the offset, also become UINames in GenerateMetaData.
            /// </summary>
            public enum EvalDataKey
            {
                In_IsOnBattery_tprev,
                In_IsOnBattery_t23,
                In_IsOnBattery_t24,
                In_IsOnBattery_yt1,
                In_IsOnBattery_yt24,
                In_IsOnBattery_p1t0,
                In_IsOnBattery_p1t24,
                In_IsOnBattery_p2t0,
                In_IsOnBattery_p2t24,
                In_IsScreenOff_tprev,
                In_IsScreenOff_t23,
                In_IsScreenOff_t24,
                In_IsScreenOff_p1t0,
                In_IsScreenOff_p2t0,
                In_DeviceTimezone,
                In_DayOfWeek,
                In_HourOfDay,
                /// <summary>
                /// The outputs follow the 17 inputs: Out_Label has value 17, Out_Probabilities0 has
                /// 18 and Out_Probabilities1 has 19.
                /// </summary>
                Out_Label,
                Out_Probabilities0,
                Out_Probabilities1
            }
            /// <summary>
            /// Follows the same ordering rule as EvalDataKey.
            /// GetModelEvaluationAnalysisEventDataAtTimeStamp reads these back and uses the
            /// PredictionCreationTime point as its check that a model has data.
            /// </summary>
            public enum EvalAnalysisDataKey
            {
                /// <summary>
                /// The three time keys are stored as OLE Automation date doubles and converted back
                /// with DateTime.FromOADate.
                /// </summary>
                PredictionCreationTime,
                PredictionPeriodStartTime,
                PredictionPeriodEndTime,
                PredictedLabel,
                PredictedProbability0,
                ActualIsOnBatteryRatio,
                LabelAccuracy,
                ProbabilityAccuracy
            }

            //PccModelDataGuids Class members
            private Guid modelEvalMetaDataBaseGuid;
            private Guid modelEvalAnalysisMetaDataBaseGuid;
            /// <summary>
            /// The offset that identifies this model; the manager finds this object by it through
            /// Single. The setter is public, but both dictionaries are filled in the constructor
            /// and do not follow a later change.
            /// </summary>
            public int modelHourOffset { get; set; }
            /// <summary>
            /// The constructor fills this with one Guid for every EvalDataKey, so indexing by any
            /// key finds an entry.
            /// </summary>
            public Dictionary<EvalDataKey, Guid> evalGuidDict = new Dictionary<EvalDataKey, Guid>();
            /// <summary>
            /// Analysis counterpart: one Guid for each of the 8 EvalAnalysisDataKey members.
            /// </summary>
            public Dictionary<EvalAnalysisDataKey, Guid> evalAnalysisGuidDict = new Dictionary<EvalAnalysisDataKey, Guid>();

            /// <summary>
            /// Both bases are set before the loops because the Generate methods read them.
            /// </summary>
            public PccModelDataGuids(int _modelHr, Guid parentId)
            {
                modelHourOffset = _modelHr;

                modelEvalMetaDataBaseGuid = parentId.Xor(MODEL_EVAL_META_DATA_BASE_GUID);
                modelEvalAnalysisMetaDataBaseGuid = parentId.Xor(MODEL_EVAL_ANALYSIS_META_DATA_BASE_GUID);

                // Enum.GetValues yields every member, so every key gets exactly one entry.
                foreach (EvalDataKey eKey in Enum.GetValues(typeof(EvalDataKey)))
                    evalGuidDict.Add(eKey, GenerateModelEvalMetaDataGuid(eKey, modelHourOffset));
                
                foreach (EvalAnalysisDataKey aKey in Enum.GetValues(typeof(EvalAnalysisDataKey)))
                    evalAnalysisGuidDict.Add(aKey, GenerateModelEvalAnalysisMetaDataGuid(aKey, modelHourOffset));
            }
            /// <summary>
            /// Returns the 17 input Guids in declared input order, with the three string-valued
            /// inputs last. A new list is built on each call.
            /// </summary>
            public List<Guid> EvalInputGuids()
            {
                return new List<Guid>()
                    {
                        evalGuidDict[EvalDataKey.In_IsOnBattery_tprev],
                        evalGuidDict[EvalDataKey.In_IsOnBattery_t23],
                        evalGuidDict[EvalDataKey.In_IsOnBattery_t24],
                        evalGuidDict[EvalDataKey.In_IsOnBattery_yt1],
                        evalGuidDict[EvalDataKey.In_IsOnBattery_yt24],
                        evalGuidDict[EvalDataKey.In_IsOnBattery_p1t0],
                        evalGuidDict[EvalDataKey.In_IsOnBattery_p1t24],
                        evalGuidDict[EvalDataKey.In_IsOnBattery_p2t0],
                        evalGuidDict[EvalDataKey.In_IsOnBattery_p2t24],
                        evalGuidDict[EvalDataKey.In_IsScreenOff_tprev],
                        evalGuidDict[EvalDataKey.In_IsScreenOff_t23],
                        evalGuidDict[EvalDataKey.In_IsScreenOff_t24],
                        evalGuidDict[EvalDataKey.In_IsScreenOff_p1t0],
                        evalGuidDict[EvalDataKey.In_IsScreenOff_p2t0],
                        evalGuidDict[EvalDataKey.In_DeviceTimezone],
                        evalGuidDict[EvalDataKey.In_DayOfWeek],
                        evalGuidDict[EvalDataKey.In_HourOfDay],
                    };
            }
            /// <summary>
            /// Returns only the three output Guids: the label and the two class probabilities, in
            /// that order.
            /// </summary>
            public List<Guid> EvalOutputGuids()
            {
                return new List<Guid>()
                    {
                        evalGuidDict[EvalDataKey.Out_Label],
                        evalGuidDict[EvalDataKey.Out_Probabilities0],
                        evalGuidDict[EvalDataKey.Out_Probabilities1],
                    };
            }
            /// <summary>
            /// The order follows Dictionary enumeration, which the Dictionary contract does not
            /// fix. Use EvalInputGuids or EvalOutputGuids when the order matters.
            /// </summary>
            public List<Guid> EvalAllGuids()
            {
                return evalGuidDict.Values.ToList();
            }
            /// <summary>
            /// Analysis counterpart of EvalAllGuids, with the same ordering caveat.
            /// </summary>
            public List<Guid> EvalAnalysisAllGuids()
            {
                return evalAnalysisGuidDict.Values.ToList();
            }
            /// <summary>
            /// Public, so a caller can derive a Guid for any offset from this instance's base. For
            /// example, offset 2 with In_IsOnBattery_t24 (value 2) gives instance 100 × 2 + 2 =
            /// 202, and offset 1 with Out_Label gives 117.
            /// </summary>
            public Guid GenerateModelEvalMetaDataGuid(EvalDataKey keyOffset, int modelHrOffset)
            {
                return modelEvalMetaDataBaseGuid.Instance(modelEvalMetaDataGuidInstanceMultiplier * modelHrOffset + (int)keyOffset);
            }
            /// <summary>
            /// Uses the analysis base. For example, offset 1 with LabelAccuracy (value 6) gives
            /// instance 106.
            /// </summary>
            private Guid GenerateModelEvalAnalysisMetaDataGuid(EvalAnalysisDataKey keyOffset, int modelHrOffset)
            {
                return modelEvalAnalysisMetaDataBaseGuid.Instance(modelEvalAnalysisMetaDataGuidInstanceMultiplier * modelHrOffset + (int)keyOffset);
            }
        }
        /// <summary>
        /// Used as ParentId on every metadata item and data point this class creates, and mixed
        /// into each model's Guid bases.
        /// </summary>
        private Guid parentId;
        /// <summary>
        /// Every getter queries this store, and the constructor subscribes DataStoreCreated to its
        /// Created event.
        /// </summary>
        private IStore dataStore;
        /// <summary>
        /// Written into the Log of both creation markers. When getCurrentVersionOnly is true, the
        /// range readers compare marker Log against this value, so only events written by this same
        /// version are returned.
        /// </summary>
        private readonly string smlsVersion;

        /// <summary>
        /// Holds one entry per model, added in the order of models. The ...AtTimeStamp readers pick
        /// an entry by position with ElementAt using the offset, while the Generate methods search
        /// by offset with Single.
        /// </summary>
        public List<PccDataManager.PccModelDataGuids> modelDataGuids = new List<PccDataManager.PccModelDataGuids>();
        /// <summary>
        /// The caller's list is kept by reference. Adding a model to it later adds no matching
        /// entry to modelDataGuids.
        /// </summary>
        public List<PccModel> models;

        /// <summary>
        /// A view of one evaluation event with outputs only. timeStamp stays DateTime.MinValue when
        /// GetModelEvaluationEventOutputPriorOrEqualToTime finds no marker.
        /// </summary>
        public class EvaluationEventOutputData
        {
            public DateTime timeStamp { get; set; } = DateTime.MinValue;
            /// <summary>
            /// Holds one entry per model whose three output points were all found at timeStamp.
            /// </summary>
            public List<PccModel.ModelEvaluationOutputResult> modelOutputResults { get; set; } = new List<PccModel.ModelEvaluationOutputResult>();
        }
        /// <summary>
        /// The full view: inputs and outputs of every model that had all 20 values at timeStamp.
        /// </summary>
        public class EvaluationEventData
        {
            public DateTime timeStamp { get; set; }
            public List<PccModel.ModelEvaluationResult> modelEvalResults { get; set; } = new List<PccModel.ModelEvaluationResult>();
        }
        /// <summary>
        /// Each model's offset produces its Guid set before the event subscription.
        /// </summary>
        public PccDataManager(string smlsVersion, Guid parentId, IStore dataStore, List<PccModel> models)
        {
            this.parentId = parentId;
            this.dataStore = dataStore;
            this.models = models;
            this.smlsVersion = smlsVersion;

            // Offsets must be unique. Two models with the same offset give two entries with the
            // same offset, and every later Single lookup for that offset then throws and only logs
            // a warning.
            foreach (var m in models)
                modelDataGuids.Add(new PccDataManager.PccModelDataGuids(m.modelHourOffset, parentId));

            // Ties this object's PsuStatusUpdated and ScreenStatusUpdated events to every record
            // batch the store reports as created.
            dataStore.Created += DataStoreCreated;
        }
        /// <summary>
        /// Builds one metadata item for every per-model value, then adds the six fixed markers.
        /// With n models the list has 28n + 6 items, for example 62 for two models. Per-model items
        /// use the derived Guid as both Id and DataGuid.
        /// </summary>
        public List<DataItemMeta> GenerateMetaData()
        {
            List<DataItemMeta> metaDataList = new List<DataItemMeta>();
            foreach (var model in models)
            {
                // Built per model, so tag names only need to be unique within one model. The
                // evaluation and analysis enums share no member names, so the two loops below
                // never collide.
                Dictionary<string, Guid> evalTags = new Dictionary<string, Guid>();

                //offset appended to naming convention to distinguish from psu and screen status models
                string nameAppend = "_" + model.modelHourOffset.ToString();
                PccModelDataGuids modelData = null;
                try
                {
                    // Single requires exactly one match. None or several makes it throw, and the
                    // catch only writes a trace warning.
                    modelData = modelDataGuids.Single(r => r.modelHourOffset == model.modelHourOffset);
                }
                catch
                {
                    Trace.WriteLine("WARNING: Cannot find matching model data guids or more than one for model: " + model.modelHourOffset.ToString());
                }

                foreach (var guid in modelData.evalGuidDict)
                    evalTags.Add(guid.Key.ToString() + nameAppend, guid.Value);
                foreach (var guid in modelData.evalAnalysisGuidDict)
                    evalTags.Add(guid.Key.ToString() + nameAppend, guid.Value);

                foreach (var k in evalTags)
                {
                    metaDataList.Add(new DataItemMeta
                    {
                        Id = k.Value,
                        ParentId = parentId,
                        DataGuid = k.Value,
                        UIName = k.Key
                    });
                }
            }
                
            // These fixed markers are added once, whatever the number of models, even when models
            // is empty.
            metaDataList.Add(new DataItemMeta
            {
                ParentId = parentId,
                Id = PCC_TELEMETRY_PUSH_MARKER_GUID,
                DataGuid = PCC_TELEMETRY_PUSH_MARKER_GUID,
                UIName = "PccTelemetryPushMarker"
            });
            metaDataList.Add(new DataItemMeta
            {
                ParentId = parentId,
                Id = PCC_MODEL_EVALUATION_CREATION_MARKER_GUID,
                DataGuid = PCC_MODEL_EVALUATION_CREATION_MARKER_GUID,
                UIName = "PccModelEvaluationCreationMarker"
            });
            metaDataList.Add(new DataItemMeta
            {
                ParentId = parentId,
                Id = PCC_ANALYSIS_CREATION_MARKER_GUID,
                DataGuid = PCC_ANALYSIS_CREATION_MARKER_GUID,
                UIName = "PccAnalysisCreationMarker"
            });
            metaDataList.Add(new DataItemMeta
            {
                ParentId = parentId,
                Id = PCC_LAST_EVALUATION_ANALYZED_MARKER_GUID,
                DataGuid = PCC_LAST_EVALUATION_ANALYZED_MARKER_GUID,
                UIName = "PccLastEvaluationAnalyzedMarker"
            });
            metaDataList.Add(new DataItemMeta
            {
                ParentId = parentId,
                Id = PCC_BAT_PROTECTION_STATUS_GUID,
                DataGuid = PCC_BAT_PROTECTION_STATUS_GUID,
                UIName = "PccBatProtectionStatus"
            });
            metaDataList.Add(new DataItemMeta
            {
                ParentId = parentId,
                Id = PCC_FW_PREDICTIONS_SENT_GUID,
                DataGuid = PCC_FW_PREDICTIONS_SENT_GUID,
                UIName = "PccFwPredictionsSent"
            });

            return metaDataList;
        }
        /// <summary>
        /// Turns each result into 20 points: 17 numeric values and 3 string inputs. One evaluation
        /// creation marker is appended at the end. Every point gets the same timeStamp, which the
        /// ...AtTimestamp readers later match exactly. For example, two results give 2 × 20 + 1 =
        /// 41 records.
        /// </summary>
        public IEnumerable<Record> GenerateModelEvaluationDataPoints(DateTime timeStamp, List<PccModel.ModelEvaluationResult> evalResults)
        {
            List<Record> evalDataPointList = new List<Record>();

            foreach (var evalResult in evalResults)
            {
                // Numeric values go straight into Val. The three string inputs need converting, so
                // they are kept in a separate dictionary.
                Dictionary<Guid, double> evalDataDict = new Dictionary<Guid, double>();
                Dictionary<Guid, string> evalDataStrDict = new Dictionary<Guid, string>();

                Dictionary<PccModelDataGuids.EvalDataKey, Guid> modelEvalGuidDict = null;
                try
                {
                    // Each result is matched by its own offset, so one call can carry results for
                    // several models.
                    modelEvalGuidDict = modelDataGuids.Single(r => r.modelHourOffset == evalResult.modelHourOffset).evalGuidDict;
                }
                catch
                {
                    Trace.WriteLine("WARNING: Cannot find matching model data guids or more than one for model: " + evalResult.modelHourOffset.ToString());
                }

                // Every Guid in a model's set is distinct, so these Adds fill 17 numeric entries
                // and 3 string entries.
                evalDataDict.Add(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsOnBattery_tprev], evalResult.input.isOnBattery_tprev);
                evalDataDict.Add(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsOnBattery_t23], evalResult.input.isOnBattery_t23);
                evalDataDict.Add(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsOnBattery_t24], evalResult.input.isOnBattery_t24);
                evalDataDict.Add(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsOnBattery_yt1], evalResult.input.isOnBattery_yt1);
                evalDataDict.Add(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsOnBattery_yt24], evalResult.input.isOnBattery_yt24);
                evalDataDict.Add(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsOnBattery_p1t0], evalResult.input.isOnBattery_p1t0);
                evalDataDict.Add(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsOnBattery_p1t24], evalResult.input.isOnBattery_p1t24);
                evalDataDict.Add(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsOnBattery_p2t0], evalResult.input.isOnBattery_p2t0);
                evalDataDict.Add(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsOnBattery_p2t24], evalResult.input.isOnBattery_p2t24);
                evalDataDict.Add(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsScreenOff_tprev], evalResult.input.isScreenOff_tprev);
                evalDataDict.Add(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsScreenOff_t23], evalResult.input.isScreenOff_t23);
                evalDataDict.Add(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsScreenOff_t24], evalResult.input.isScreenOff_t24);
                evalDataDict.Add(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsScreenOff_p1t0], evalResult.input.isScreenOff_p1t0);
                evalDataDict.Add(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsScreenOff_p2t0], evalResult.input.isScreenOff_p2t0);
                evalDataStrDict.Add(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_DeviceTimezone], evalResult.input.deviceTimezone);
                evalDataStrDict.Add(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_DayOfWeek], evalResult.input.dayOfWeek);
                evalDataStrDict.Add(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_HourOfDay], evalResult.input.hourOfDay);
                // The label is stored as a double, and the readers cast it back to long.
                evalDataDict.Add(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.Out_Label], evalResult.output.label);

                // Indexes 0 and 1 are the two class probabilities. A probabilities array with
                // fewer than two entries throws here.
                evalDataDict.Add(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.Out_Probabilities0], evalResult.output.probabilities[0]);
                evalDataDict.Add(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.Out_Probabilities1], evalResult.output.probabilities[1]);

                // Dictionary enumeration order decides the order of points in the returned list.
                // The readers look points up by id and timestamp, so they do not depend on that
                // order.
                foreach (var subData in evalDataDict)
                {
                    DataPoint evalDataPoint = new DataPoint
                    {
                        Id = subData.Key,
                        ParentId = parentId,
                        Val = subData.Value,
                        Timestamp = timeStamp,
                    };
                    evalDataPointList.Add(evalDataPoint);
                }
                // Each string input is stored twice: the raw text in Log, which is what the
                // readers restore, and a numeric form in Val.
                foreach (var subDataStr in evalDataStrDict)
                {
                    double val = 0;
                    // Timezone strings are converted by PccModel.ModelTimezoneStringToId.
                    // Day-of-week and hour strings are parsed as integers.
                    if (subDataStr.Key == modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_DeviceTimezone])
                    {
                        val = PccModel.ModelTimezoneStringToId(subDataStr.Value);
                    }
                    else
                    {
                        int intVal = 0;
                        // For example, hourOfDay "17" gives Val 17 and Log "17". Text that fails
                        // to parse leaves Val at 0, logs a warning and still writes the point with
                        // its Log text.
                        if (int.TryParse(subDataStr.Value, out intVal))
                        {
                            val = intVal;
                        }
                        else
                        {
                            Trace.WriteLine("WARNING: Parse of DeviceTimeZone failed (continuing anyways): " + subDataStr.Key.ToString());
                        }
                    }
                    DataPoint evalDataPoint = new DataPoint
                    {
                        Id = subDataStr.Key,
                        ParentId = parentId,
                        Log = subDataStr.Value,
                        Val = val,
                        Timestamp = timeStamp,
                    };
                    evalDataPointList.Add(evalDataPoint);
                }

            }

            //if records are generated, save a data point that marks the smls version used to create them
            if (evalDataPointList.Any())
            {
                DataPoint evalDataPoint = new DataPoint
                {
                    Id = PCC_MODEL_EVALUATION_CREATION_MARKER_GUID,
                    ParentId = parentId,
                    Log = smlsVersion,
                    Timestamp = timeStamp,
                };
                evalDataPointList.Add(evalDataPoint);
            }

            return evalDataPointList;
        }
        /// <summary>
        /// Turns each analysis into 8 value points and one analysis creation marker, all stamped
        /// with that analysis's analysisCreationTime. A last-analyzed marker at
        /// lastEvaluationAnalyzedTime is always appended, so an empty list still returns one
        /// record, and two analyses return 2 × 9 + 1 = 19 records.
        /// </summary>
        public IEnumerable<Record> GenerateModelEvaluationAnalysisDataPoints(List<PccEvaluationAnalyzer.EvaluationAnalysisData> analyses, DateTime lastEvaluationAnalyzedTime)
        {
            List<Record> evalDataPointList = new List<Record>();

            foreach (var analysis in analyses)
            {
                Dictionary<Guid, double> evalAnalysisDict = new Dictionary<Guid, double>();

                Dictionary<PccModelDataGuids.EvalAnalysisDataKey, Guid> modelEvalAnalysisGuidDict = null;
                try
                {
                    // Each analysis is matched by its own offset, so analyses for several models
                    // can be mixed in one call.
                    modelEvalAnalysisGuidDict = modelDataGuids.Single(r => r.modelHourOffset == analysis.modelHourOffset).evalAnalysisGuidDict;
                }
                catch
                {
                    Trace.WriteLine("WARNING: Cannot find matching model data guids or more than one for model: " + analysis.modelHourOffset.ToString());
                }

                // ToOADate gives days since 30 December 1899 as a double. For example, midnight on
                // 1 January 1900 becomes 2.0.
                evalAnalysisDict.Add(modelEvalAnalysisGuidDict[PccModelDataGuids.EvalAnalysisDataKey.PredictionCreationTime], analysis.predictionCreationTime.ToOADate());
                evalAnalysisDict.Add(modelEvalAnalysisGuidDict[PccModelDataGuids.EvalAnalysisDataKey.PredictionPeriodStartTime], analysis.predictionPeriodStartTime.ToOADate());
                evalAnalysisDict.Add(modelEvalAnalysisGuidDict[PccModelDataGuids.EvalAnalysisDataKey.PredictionPeriodEndTime], analysis.predictionPeriodEndTime.ToOADate());
                evalAnalysisDict.Add(modelEvalAnalysisGuidDict[PccModelDataGuids.EvalAnalysisDataKey.PredictedLabel], analysis.predictedLabel);
                evalAnalysisDict.Add(modelEvalAnalysisGuidDict[PccModelDataGuids.EvalAnalysisDataKey.PredictedProbability0], analysis.predictedProbability0);
                evalAnalysisDict.Add(modelEvalAnalysisGuidDict[PccModelDataGuids.EvalAnalysisDataKey.ActualIsOnBatteryRatio], analysis.actualIsOnBatteryRatio);
                evalAnalysisDict.Add(modelEvalAnalysisGuidDict[PccModelDataGuids.EvalAnalysisDataKey.LabelAccuracy], analysis.labelAccuracy);
                evalAnalysisDict.Add(modelEvalAnalysisGuidDict[PccModelDataGuids.EvalAnalysisDataKey.ProbabilityAccuracy], analysis.probabilityAccuracy);

                foreach (var subAnalysis in evalAnalysisDict)
                {
                    DataPoint evalDataPoint = new DataPoint
                    {
                        Id = subAnalysis.Key,
                        ParentId = parentId,
                        Val = subAnalysis.Value,
                        Timestamp = analysis.analysisCreationTime,
                    };
                    evalDataPointList.Add(evalDataPoint);
                }

                //save a data point that marks the smls version used to create the analysis
                DataPoint analysisCreationTimeDataPoint = new DataPoint
                {
                    Id = PCC_ANALYSIS_CREATION_MARKER_GUID,
                    ParentId = parentId,
                    Log = smlsVersion,
                    Timestamp = analysis.analysisCreationTime,
                };
                // One marker is written per analysis. GetModelEvaluationAnalysisEventData later
                // searches for these markers.
                evalDataPointList.Add(analysisCreationTimeDataPoint);
            }

            //save a data point that marks the last time of an evaluation that was analyzed
            DataPoint lastEvaluationAnalyzedDataPoint = new DataPoint
            {
                Id = PCC_LAST_EVALUATION_ANALYZED_MARKER_GUID,
                ParentId = parentId,
                Val = 0,
                Timestamp = lastEvaluationAnalyzedTime,
            };
            // Val is always 0. GetLastEvaluationAnalyzedTime reads only the latest timestamp
            // stored under this id.
            evalDataPointList.Add(lastEvaluationAnalyzedDataPoint);

            return evalDataPointList;
        }
        /// <summary>
        /// Returns a single marker point at pushTime. GetAllTelemetryPushTimes and
        /// GetLastTelemetryPushTime read these timestamps back.
        /// </summary>
        public IEnumerable<Record> GenerateTelemetryPushDataPoints(DateTime pushTime)
        {
            List<Record> recordsList = new List<Record>();

            DataPoint telemetryPushDataPoint = new DataPoint
            {
                Id = PCC_TELEMETRY_PUSH_MARKER_GUID,
                ParentId = parentId,
                Val = 0,
                Timestamp = pushTime,
            };
            recordsList.Add(telemetryPushDataPoint);

            return recordsList;
        }
        /// <summary>
        /// Stores the caller's status value under the fixed battery protection id, as a one-item
        /// list.
        /// </summary>
        public IEnumerable<Record> GenerateBatteryProtectionStatusDataPoint(DateTime timeStamp, double data)
        {
            List<Record> recordsList = new List<Record>();

            DataPoint batteryProtectionStatusDataPoint = new DataPoint
            {
                Id = PCC_BAT_PROTECTION_STATUS_GUID,
                ParentId = parentId,
                Val = data,
                Timestamp = timeStamp,
            };
            recordsList.Add(batteryProtectionStatusDataPoint);

            return recordsList;
        }
        /// <summary>
        /// Stores the sent prediction value under the fixed firmware prediction id at sentTime, as
        /// a one-item list.
        /// </summary>
        public IEnumerable<Record> GeneratePredictionsSentToFirmwareDataPoint(DateTime sentTime, double predictionValue)
        {
            List<Record> recordsList = new List<Record>();

            DataPoint pccPredictionSentDataPoint = new DataPoint
            {
                Id = PCC_FW_PREDICTIONS_SENT_GUID,
                ParentId = parentId,
                Val = predictionValue,
                Timestamp = sentTime,
            };
            recordsList.Add(pccPredictionSentDataPoint);

            return recordsList;
        }
        /// <summary>
        /// Queries the evaluation creation marker rather than any model's value points, so each
        /// evaluation counts once however many models it covered.
        /// </summary>
        public DateTime GetLastModelEvaluationTimestamp()
        {
            return DataPointParsing.GetLatestDataStoreTimestamp(this.dataStore, DateTime.MinValue, PCC_MODEL_EVALUATION_CREATION_MARKER_GUID);
        }
        /// <summary>
        /// Uses a creation marker id from Worker, not one of the ids defined in this class.
        /// </summary>
        public DateTime GetLastDataStoreCreationTimestamp()
        {
            return DataPointParsing.GetLatestDataStoreTimestamp(this.dataStore, DateTime.MinValue, Worker.SMLS_DATASTORE_CREATION_MARKER_GUID);
        }
        public DateTime GetLastEvaluationAnalyzedTime()
        {
            return DataPointParsing.GetLatestDataStoreTimestamp(this.dataStore, DateTime.MinValue, PCC_LAST_EVALUATION_ANALYZED_MARKER_GUID);
        }
        public DateTime GetLastEvaluationAnalysisCreationTime()
        {
            return DataPointParsing.GetLatestDataStoreTimestamp(this.dataStore, DateTime.MinValue, PCC_ANALYSIS_CREATION_MARKER_GUID);
        }
        /// <summary>
        /// Returns the timestamp of every push marker, in the order DataPointParsing returns them.
        /// </summary>
        public List<DateTime> GetAllTelemetryPushTimes()
        {
            return DataPointParsing.GetAllDataPoints(this.dataStore, PCC_TELEMETRY_PUSH_MARKER_GUID)
                .Select(r => r.Timestamp).ToList();
        }
        public DateTime GetLastTelemetryPushTime()
        {
            return DataPointParsing.GetLatestDataStoreTimestamp(this.dataStore, DateTime.MinValue, PCC_TELEMETRY_PUSH_MARKER_GUID);
        }
        /// <summary>
        /// Finds the latest evaluation marker at or before timeStamp and loads outputs at that
        /// marker's exact timestamp. With no marker, the result is an empty object whose timeStamp
        /// is DateTime.MinValue.
        /// </summary>
        public EvaluationEventOutputData GetModelEvaluationEventOutputPriorOrEqualToTime(DateTime timeStamp)
        {
            EvaluationEventOutputData evaluationData = new EvaluationEventOutputData();

            DataPoint latestDataPoint = DataPointParsing.GetDataPointPriorOrEqualToTime(dataStore, timeStamp, PCC_MODEL_EVALUATION_CREATION_MARKER_GUID);
            if (latestDataPoint != null)
                evaluationData = GetModelEvaluationEventOutputDataAtTimeStamp(latestDataPoint.Timestamp);

            return evaluationData;
        }
        /// <summary>
        /// Finds the evaluation creation markers in the interval and, if asked, keeps only those
        /// whose Log equals smlsVersion. It then loads outputs once per marker timestamp, so
        /// markers from another version are skipped entirely.
        /// </summary>
        public List<EvaluationEventOutputData> GetModelEvaluationEventOutputData(DateTime searchStart, DateTime searchEnd, bool getCurrentVersionOnly)
        {
            List<EvaluationEventOutputData> evaluationDataList = new List<EvaluationEventOutputData>();

            List<DataPoint> evalCreationMarkerDataPoints = DataPointParsing.GetDataPointsWithinInterval(this.dataStore, searchStart, searchEnd, PCC_MODEL_EVALUATION_CREATION_MARKER_GUID, false, true);

            List<DateTime> timeStamps = new List<DateTime>();

            if (getCurrentVersionOnly)
                timeStamps = evalCreationMarkerDataPoints.Where(r => r.Log == smlsVersion).Select(r => r.Timestamp).ToList();
            else
                timeStamps = evalCreationMarkerDataPoints.Select(r => r.Timestamp).ToList();

            // Each timestamp costs one store query per model and value, so the work grows with
            // markers × models × 3.
            foreach (DateTime timeStamp in timeStamps)
                evaluationDataList.Add(GetModelEvaluationEventOutputDataAtTimeStamp(timeStamp));

            return evaluationDataList;
        }
        /// <summary>
        /// Same marker selection as GetModelEvaluationEventOutputData, but it loads all 20 inputs
        /// and outputs for each timestamp.
        /// </summary>
        public List<EvaluationEventData> GetModelEvaluationEventData(DateTime searchStart, DateTime searchEnd, bool getCurrentVersionOnly)
        {
            List<EvaluationEventData> evaluationDataList = new List<EvaluationEventData>();

            List<DataPoint> dataPoints = DataPointParsing.GetDataPointsWithinInterval(this.dataStore, searchStart, searchEnd, PCC_MODEL_EVALUATION_CREATION_MARKER_GUID, false, true);

            List<DateTime> timeStamps = new List<DateTime>();
            if (getCurrentVersionOnly)
                timeStamps = dataPoints.Where(r => r.Log == smlsVersion).Select(r => r.Timestamp).ToList();
            else
                timeStamps = dataPoints.Select(r => r.Timestamp).ToList();

            foreach (DateTime timeStamp in timeStamps)
                evaluationDataList.Add(GetModelEvaluationEventDataAtTimestamp(timeStamp));

            return evaluationDataList;
        }
        /// <summary>
        /// Same selection, but over analysis creation markers. Each timestamp yields one
        /// EvaluationAnalysisData.
        /// </summary>
        public List<PccEvaluationAnalyzer.EvaluationAnalysisData> GetModelEvaluationAnalysisEventData(DateTime searchStart, DateTime searchEnd, bool getCurrentVersionOnly)
        {
            List<PccEvaluationAnalyzer.EvaluationAnalysisData> evaluationDataList = new List<PccEvaluationAnalyzer.EvaluationAnalysisData>();

            List<DataPoint> evalCreationMarkerDataPoints = DataPointParsing.GetDataPointsWithinInterval(this.dataStore, searchStart, searchEnd, PCC_ANALYSIS_CREATION_MARKER_GUID, false, true);

            List<DateTime> timeStamps = new List<DateTime>();
            if (getCurrentVersionOnly)
                timeStamps = evalCreationMarkerDataPoints.Where(r => r.Log == smlsVersion).Select(r => r.Timestamp).ToList();
            else
                timeStamps = evalCreationMarkerDataPoints.Select(r => r.Timestamp).ToList();

            foreach (DateTime timeStamp in timeStamps)
                evaluationDataList.Add(GetModelEvaluationAnalysisEventDataAtTimeStamp(timeStamp));

            return evaluationDataList;
        }
        /// <summary>
        /// For each model, reads the three output points whose timestamp exactly equals timeStamp.
        /// If any of them is missing, First throws and that model is skipped by continue, so the
        /// result may hold fewer entries than there are models, or none.
        /// </summary>
        public EvaluationEventOutputData GetModelEvaluationEventOutputDataAtTimeStamp(DateTime timeStamp)
        {
            EvaluationEventOutputData evaluationData = new EvaluationEventOutputData();
            evaluationData.timeStamp = timeStamp;

            foreach (var model in models)
            {
                // Selects the Guid set by position, using the model's offset as the list index.
                // modelDataGuids is in the same order as models.
                PccModelDataGuids modelData = modelDataGuids.ElementAt(model.modelHourOffset);
                Dictionary<PccModelDataGuids.EvalDataKey, Guid> modelEvalGuidDict = modelData.evalGuidDict;

                PccModel.ModelEvaluationOutputResult outputData = new PccModel.ModelEvaluationOutputResult();
                outputData.modelHourOffset = model.modelHourOffset;

                try
                {
                    // The stored doubles are cast to long for the label and to float for the
                    // probabilities, reversing the double storage in
                    // GenerateModelEvaluationDataPoints.
                    outputData.output.label = (long)dataStore.Where(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.Out_Label], r => (r as DataPoint).Timestamp == timeStamp)
                        .Select(r => r as DataPoint)
                        .First()
                        .Val;
                    outputData.output.probabilities[0] = (float)dataStore.Where(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.Out_Probabilities0], r => (r as DataPoint).Timestamp == timeStamp)
                        .Select(r => r as DataPoint)
                        .First()
                        .Val;
                    outputData.output.probabilities[1] = (float)dataStore.Where(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.Out_Probabilities1], r => (r as DataPoint).Timestamp == timeStamp)
                        .Select(r => r as DataPoint)
                        .First()
                        .Val;
                }
                catch
                {
                    continue;
                }

                evaluationData.modelOutputResults.Add(outputData);
            }

            return evaluationData;
        }
        /// <summary>
        /// Same pattern as the output reader, but for all 20 values. One missing value drops that
        /// model's whole result through the catch.
        /// </summary>
        public EvaluationEventData GetModelEvaluationEventDataAtTimestamp(DateTime timeStamp)
        {
            EvaluationEventData evaluationData = new EvaluationEventData();
            evaluationData.timeStamp = timeStamp;

            foreach (var model in models)
            {
                PccModelDataGuids modelData = modelDataGuids.ElementAt(model.modelHourOffset);
                Dictionary<PccModelDataGuids.EvalDataKey, Guid> modelEvalGuidDict = modelData.evalGuidDict;

                PccModel.ModelEvaluationResult evalData = new PccModel.ModelEvaluationResult();
                evalData.modelHourOffset = model.modelHourOffset;

                try
                {
                    evalData.input.isOnBattery_tprev = (float)dataStore.Where(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsOnBattery_tprev], r => (r as DataPoint).Timestamp == timeStamp)
                        .Select(r => r as DataPoint)
                        .First()
                        .Val;
                    evalData.input.isOnBattery_t23 = (float)dataStore.Where(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsOnBattery_t23], r => (r as DataPoint).Timestamp == timeStamp)
                        .Select(r => r as DataPoint)
                        .First()
                        .Val;
                    evalData.input.isOnBattery_t24 = (float)dataStore.Where(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsOnBattery_t24], r => (r as DataPoint).Timestamp == timeStamp)
                        .Select(r => r as DataPoint)
                        .First()
                        .Val;
                    evalData.input.isOnBattery_yt1 = (float)dataStore.Where(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsOnBattery_yt1], r => (r as DataPoint).Timestamp == timeStamp)
                        .Select(r => r as DataPoint)
                        .First()
                        .Val;
                    evalData.input.isOnBattery_yt24 = (float)dataStore.Where(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsOnBattery_yt24], r => (r as DataPoint).Timestamp == timeStamp)
                        .Select(r => r as DataPoint)
                        .First()
                        .Val;
                    evalData.input.isOnBattery_p1t0 = (float)dataStore.Where(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsOnBattery_p1t0], r => (r as DataPoint).Timestamp == timeStamp)
                        .Select(r => r as DataPoint)
                        .First()
                        .Val;
                    evalData.input.isOnBattery_p1t24 = (float)dataStore.Where(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsOnBattery_p1t24], r => (r as DataPoint).Timestamp == timeStamp)
                        .Select(r => r as DataPoint)
                        .First()
                        .Val;
                    evalData.input.isOnBattery_p2t0 = (float)dataStore.Where(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsOnBattery_p2t0], r => (r as DataPoint).Timestamp == timeStamp)
                        .Select(r => r as DataPoint)
                        .First()
                        .Val;
                    evalData.input.isOnBattery_p2t24 = (float)dataStore.Where(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsOnBattery_p2t24], r => (r as DataPoint).Timestamp == timeStamp)
                        .Select(r => r as DataPoint)
                        .First()
                        .Val;
                    evalData.input.isScreenOff_tprev = (float)dataStore.Where(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsScreenOff_tprev], r => (r as DataPoint).Timestamp == timeStamp)
                        .Select(r => r as DataPoint)
                        .First()
                        .Val;
                    evalData.input.isScreenOff_t23 = (float)dataStore.Where(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsScreenOff_t23], r => (r as DataPoint).Timestamp == timeStamp)
                        .Select(r => r as DataPoint)
                        .First()
                        .Val;
                    evalData.input.isScreenOff_t24 = (float)dataStore.Where(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsScreenOff_t24], r => (r as DataPoint).Timestamp == timeStamp)
                        .Select(r => r as DataPoint)
                        .First()
                        .Val;
                    evalData.input.isScreenOff_p1t0 = (float)dataStore.Where(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsScreenOff_p1t0], r => (r as DataPoint).Timestamp == timeStamp)
                        .Select(r => r as DataPoint)
                        .First()
                        .Val;
                    evalData.input.isScreenOff_p2t0 = (float)dataStore.Where(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_IsScreenOff_p2t0], r => (r as DataPoint).Timestamp == timeStamp)
                        .Select(r => r as DataPoint)
                        .First()
                        .Val;
                    // The three string inputs are restored from Log, not from the numeric Val
                    // written beside them, so the original text comes back unchanged.
                    evalData.input.deviceTimezone = dataStore.Where(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_DeviceTimezone], r => (r as DataPoint).Timestamp == timeStamp)
                        .Select(r => r as DataPoint)
                        .First()
                        .Log;
                    evalData.input.dayOfWeek = dataStore.Where(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_DayOfWeek], r => (r as DataPoint).Timestamp == timeStamp)
                        .Select(r => r as DataPoint)
                        .First()
                        .Log;
                    evalData.input.hourOfDay = dataStore.Where(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.In_HourOfDay], r => (r as DataPoint).Timestamp == timeStamp)
                        .Select(r => r as DataPoint)
                        .First()
                        .Log;
                    evalData.output.label = (long)dataStore.Where(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.Out_Label], r => (r as DataPoint).Timestamp == timeStamp)
                        .Select(r => r as DataPoint)
                        .First()
                        .Val;
                    evalData.output.probabilities[0] = (float)dataStore.Where(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.Out_Probabilities0], r => (r as DataPoint).Timestamp == timeStamp)
                        .Select(r => r as DataPoint)
                        .First()
                        .Val;
                    evalData.output.probabilities[1] = (float)dataStore.Where(modelEvalGuidDict[PccModelDataGuids.EvalDataKey.Out_Probabilities1], r => (r as DataPoint).Timestamp == timeStamp)
                        .Select(r => r as DataPoint)
                        .First()
                        .Val;
                }
                catch
                {
                    continue;
                }

                evaluationData.modelEvalResults.Add(evalData);
            }

            return evaluationData;
        }
        /// <summary>
        /// Returns one analysis, not one per model. Models are tried in order; the first whose
        /// eight values are all found at timeStamp fills the object, and break stops the loop. If a
        /// read throws partway, the fields already set stay until a later model overwrites them. If
        /// no model has data, the object keeps its defaults.
        /// </summary>
        public PccEvaluationAnalyzer.EvaluationAnalysisData GetModelEvaluationAnalysisEventDataAtTimeStamp(DateTime timeStamp)
        {
            PccEvaluationAnalyzer.EvaluationAnalysisData analysisData = new PccEvaluationAnalyzer.EvaluationAnalysisData();

            foreach (var model in models)
            {
                PccModelDataGuids modelData = modelDataGuids.ElementAt(model.modelHourOffset);
                Dictionary<PccModelDataGuids.EvalAnalysisDataKey, Guid> modelEvalAnalysisGuidDict = modelData.evalAnalysisGuidDict;

                //this is a check to see if this data exists, otherwise its an empty dataset 
                DataPoint dataExists = dataStore.Where(modelEvalAnalysisGuidDict[PccModelDataGuids.EvalAnalysisDataKey.PredictionCreationTime], r => (r as DataPoint).Timestamp == timeStamp)
                    .Select(r => r as DataPoint)
                    .FirstOrDefault();

                // Models with no PredictionCreationTime point at this timestamp are skipped
                // without running the eight lookups.
                if (dataExists != null)
                {
                    try
                    {
                        analysisData.analysisCreationTime = timeStamp;
                        analysisData.modelHourOffset = model.modelHourOffset;
                        // FromOADate reverses the ToOADate used when writing, so the times
                        // round-trip through doubles.
                        analysisData.predictionCreationTime = DateTime.FromOADate(dataStore.Where(modelEvalAnalysisGuidDict[PccModelDataGuids.EvalAnalysisDataKey.PredictionCreationTime], r => (r as DataPoint).Timestamp == timeStamp)
                            .Select(r => r as DataPoint)
                            .First()
                            .Val);
                        analysisData.predictionPeriodStartTime = DateTime.FromOADate(dataStore.Where(modelEvalAnalysisGuidDict[PccModelDataGuids.EvalAnalysisDataKey.PredictionPeriodStartTime], r => (r as DataPoint).Timestamp == timeStamp)
                            .Select(r => r as DataPoint)
                            .First()
                            .Val);
                        analysisData.predictionPeriodEndTime = DateTime.FromOADate(dataStore.Where(modelEvalAnalysisGuidDict[PccModelDataGuids.EvalAnalysisDataKey.PredictionPeriodEndTime], r => (r as DataPoint).Timestamp == timeStamp)
                            .Select(r => r as DataPoint)
                            .First()
                            .Val);
                        analysisData.predictedLabel = dataStore.Where(modelEvalAnalysisGuidDict[PccModelDataGuids.EvalAnalysisDataKey.PredictedLabel], r => (r as DataPoint).Timestamp == timeStamp)
                            .Select(r => r as DataPoint)
                            .First()
                            .Val;
                        analysisData.predictedProbability0 = dataStore.Where(modelEvalAnalysisGuidDict[PccModelDataGuids.EvalAnalysisDataKey.PredictedProbability0], r => (r as DataPoint).Timestamp == timeStamp)
                            .Select(r => r as DataPoint)
                            .First()
                            .Val;
                        analysisData.actualIsOnBatteryRatio = dataStore.Where(modelEvalAnalysisGuidDict[PccModelDataGuids.EvalAnalysisDataKey.ActualIsOnBatteryRatio], r => (r as DataPoint).Timestamp == timeStamp)
                            .Select(r => r as DataPoint)
                            .First()
                            .Val;
                        analysisData.labelAccuracy = dataStore.Where(modelEvalAnalysisGuidDict[PccModelDataGuids.EvalAnalysisDataKey.LabelAccuracy], r => (r as DataPoint).Timestamp == timeStamp)
                            .Select(r => r as DataPoint)
                            .First()
                            .Val;
                        analysisData.probabilityAccuracy = dataStore.Where(modelEvalAnalysisGuidDict[PccModelDataGuids.EvalAnalysisDataKey.ProbabilityAccuracy], r => (r as DataPoint).Timestamp == timeStamp)
                            .Select(r => r as DataPoint)
                            .First()
                            .Val;
                        break;
                    }
                    catch
                    {

                    }
                }
            }

            return analysisData;
        }
        /// <summary>
        /// Reads the power source status from a request id defined in RequestData.
        /// PccModel.DefaultAcDcStatus is cast to int and passed along with the timestamp.
        /// </summary>
        public double GetPsuStatusAtTimeStamp(DateTime timeStamp)
        {
            return DataPointParsing.GetDataPointValuePriorOrEqualToTime(this.dataStore, timeStamp, (int)PccModel.DefaultAcDcStatus, RequestData.POWER_BROADCAST_ACDC_POWER_SOURCE_STATUS);
        }
        /// <summary>
        /// Same query as GetPsuStatusAtTimeStamp, but for monitor status, passing
        /// PccModel.DefaultMonitorStatus cast to int.
        /// </summary>
        public double GetScreenStatusAtTimeStamp(DateTime timeStamp)
        {
            return DataPointParsing.GetDataPointValuePriorOrEqualToTime(this.dataStore, timeStamp, (int)PccModel.DefaultMonitorStatus, RequestData.POWER_BROADCAST_MONITOR_STATUS);
        }
        /// <summary>
        /// Passes defaultVal to DataPointParsing, which is 0 unless the caller gives one.
        /// </summary>
        public double GetBatProtectionStatusAtTimeStamp(DateTime timeStamp, double defaultVal = 0)
        {
            return DataPointParsing.GetDataPointValuePriorOrEqualToTime(this.dataStore, timeStamp, defaultVal, PCC_BAT_PROTECTION_STATUS_GUID);
        }
        /// <summary>
        /// Reads the remaining charge percentage from the RequestData id, with the same defaultVal
        /// handling.
        /// </summary>
        public double GetBatRsocAtTimeStamp(DateTime timeStamp, double defaultVal = 0)
        {
            return DataPointParsing.GetDataPointValuePriorOrEqualToTime(this.dataStore, timeStamp, defaultVal, RequestData.POWER_MANAGER_REMAINING_CHARGE_PERCENT);
        }
        /// <summary>
        /// Returns the whole DataPoint, not just its value, so callers also get its timestamp.
        /// </summary>
        public DataPoint GetPccFwPredictionPriorOrEqualToTime(DateTime timeStamp)
        {
            return DataPointParsing.GetDataPointPriorOrEqualToTime(this.dataStore, timeStamp, PCC_FW_PREDICTIONS_SENT_GUID);
        }
        /// <summary>
        /// Returns every stored PSU status point, with no time filter.
        /// </summary>
        public List<DataPoint> GetAllPsuStatuses()
        {
            return DataPointParsing.GetAllDataPoints(this.dataStore, RequestData.POWER_BROADCAST_ACDC_POWER_SOURCE_STATUS);
        }
        public List<DataPoint> GetAllScreenStatuses()
        {
            return DataPointParsing.GetAllDataPoints(this.dataStore, RequestData.POWER_BROADCAST_MONITOR_STATUS);
        }
        /// <summary>
        /// These span getters pass true for both flags, where the evaluation range readers pass
        /// false, true.
        /// </summary>
        public List<DataPoint> GetPsuStatusesWithinSpan(DateTime startTime, DateTime endTime)
        {
            return DataPointParsing.GetDataPointsWithinInterval(this.dataStore, startTime, endTime, RequestData.POWER_BROADCAST_ACDC_POWER_SOURCE_STATUS, true, true);
        }
        public List<DataPoint> GetScreenStatusesWithinSpan(DateTime startTime, DateTime endTime)
        {
            return DataPointParsing.GetDataPointsWithinInterval(this.dataStore, startTime, endTime, RequestData.POWER_BROADCAST_MONITOR_STATUS, true, true);
        }
        public List<DataPoint> GetBatProtectionStatusDataWithinSpan(DateTime startTime, DateTime endTime)
        {
            return DataPointParsing.GetDataPointsWithinInterval(this.dataStore, startTime, endTime, PCC_BAT_PROTECTION_STATUS_GUID, true, true);
        }
        public List<DataPoint> GetBatRsocDataWithinSpan(DateTime startTime, DateTime endTime)
        {
            return DataPointParsing.GetDataPointsWithinInterval(this.dataStore, startTime, endTime, RequestData.POWER_MANAGER_REMAINING_CHARGE_PERCENT, true, true);
        }
        public List<DataPoint> GetPccFwPredictionsSentDataWithinSpan(DateTime startTime, DateTime endTime)
        {
            return DataPointParsing.GetDataPointsWithinInterval(this.dataStore, startTime, endTime, PCC_FW_PREDICTIONS_SENT_GUID, true, true);
        }

        /// <summary>
        /// Raised from DataStoreCreated with no arguments, so subscribers must query the store, for
        /// example with GetAllPsuStatuses, to see the new values.
        /// </summary>
        public event Action PsuStatusUpdated;
        public event Action ScreenStatusUpdated;
        /// <summary>
        /// Subscribed to the store's Created event in the constructor. Each batch raises each event
        /// at most once, however many matching points it holds, and a batch with both kinds raises
        /// the PSU event before the screen event.
        /// </summary>
        public void DataStoreCreated(IEnumerable<Record> records)
        {
            // The is check skips records that are not DataPoints before the cast. ToList runs the
            // filter at once over the batch.
            var dpsPsuStatus = records.Where(r => r is DataPoint && r.Id == RequestData.POWER_BROADCAST_ACDC_POWER_SOURCE_STATUS).Select(r => r as DataPoint).ToList();
            var dpsScreenStatus = records.Where(r => r is DataPoint && r.Id == RequestData.POWER_BROADCAST_MONITOR_STATUS).Select(r => r as DataPoint).ToList();
            if (dpsPsuStatus.Any())
                PsuStatusUpdated?.Invoke();
            if (dpsScreenStatus.Any())
                ScreenStatusUpdated?.Invoke();
        }
    }
}
