/*
 * Wraps one loaded ONNX model (Windows ML) that predicts whether the device will be on battery
 * during a one-hour period modelHourOffset hours after the evaluation time. GenerateInputs turns
 * ordered PSU and screen status history into 14 ratio features taken from fixed one-hour windows
 * in the past, plus time-zone, day-of-week and hour-of-day strings. GenerateOutputs binds these to
 * the model's named inputs, runs the session and reads back a label and two probabilities.
 * EvaluateModel joins the two steps and returns null when the model run fails. The static ratio
 * and time-zone helpers are shared with the analyzer and evaluator.
 */
using Microsoft.AI.MachineLearning;
using SurfaceMLService.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Windows.Storage.Streams;
using LadybugCore.Model;
using static SurfaceMLService.Utilities.Win32API;

namespace SurfaceMLService.Pcc
{
    /// <summary>
    /// Owns a LearningModel and its session; both are created in the constructor and released in
    /// Dispose.
    /// </summary>
    public class PccModel : IDisposable
    {
        //data for model evaluation
        const int InputPeriodTimeHrs = 1;
        /// <summary>
        /// Hour offsets of the feature windows; except for tprev, each is added to modelHourOffset,
        /// so every window is placed relative to the predicted period's start (currentTime +
        /// modelHourOffset).
        /// </summary>
        const int InputOffsetTimeHrs_tPrev = 0;
        const int InputOffsetTimeHrs_t23 = -23;
        const int InputOffsetTimeHrs_t24 = -24;
        const int InputOffsetTimeHrs_yt1 = -25;
        const int InputOffsetTimeHrs_yt24 = -48;
        const int InputOffsetTimeHrs_p1t0 = -168;
        const int InputOffsetTimeHrs_p1t24 = -192;
        const int InputOffsetTimeHrs_p2t0 = -336;
        const int InputOffsetTimeHrs_p2t24 = -360;

        LearningModel learningModel = null;
        LearningModelSession learningModelSession;

        /// <summary>
        /// Windows time-zone ids that are passed to the model unchanged; any other zone is sent as
        /// GMT Standard Time.
        /// </summary>
        const string timeZone_GMTStandardTime = "GMT Standard Time";
        const string timeZone_EasternStandardTime = "Eastern Standard Time";
        const string timeZone_PacificStandardTime = "Pacific Standard Time";
        const string timeZone_CentralStandardTime = "Central Standard Time";
        const string timeZone_TokyoStandardTime = "Tokyo Standard Time";
        const string timeZone_ChinaStandardTime = "China Standard Time";
        const string timeZone_WestEuropeStandardTime = "W. Europe Standard Time";

        public const MonitorPowerStatus DefaultMonitorStatus = MonitorPowerStatus.On;
        /// <summary>
        /// Starting AC/DC status handed to the ratio helper when the caller gives none.
        /// </summary>
        public const SYSTEM_POWER_CONDITION DefaultAcDcStatus = SYSTEM_POWER_CONDITION.PoDc;

        /// <summary>
        /// Length of a predicted period; the analyzer scores periods of this one-hour length.
        /// </summary>
        public const int PREDICTION_PERIOD_TIME_SPAN_HRS = 1;
        /// <summary>
        /// Hours between the evaluation time and the start of the period this model predicts;
        /// copied into every result so the analyzer can place the period.
        /// </summary>
        public int modelHourOffset = 0;

        /// <summary>
        /// Feature values in the form the model's inputs take: ratios as floats and the categorical
        /// features as strings.
        /// </summary>
        public class ModelInput
        {
            public float isOnBattery_tprev { get; set; }
            public float isOnBattery_t23 { get; set; }
            public float isOnBattery_t24 { get; set; }
            public float isOnBattery_yt1 { get; set; }
            public float isOnBattery_yt24 { get; set; }
            public float isOnBattery_p1t0 { get; set; }
            public float isOnBattery_p1t24 { get; set; }
            public float isOnBattery_p2t0 { get; set; }
            public float isOnBattery_p2t24 { get; set; }

            public float isScreenOff_tprev { get; set; }
            public float isScreenOff_t23 { get; set; }
            public float isScreenOff_t24 { get; set; }
            public float isScreenOff_p1t0 { get; set; }
            public float isScreenOff_p2t0 { get; set; }

            public string deviceTimezone { get; set; } = "";

            public string dayOfWeek { get; set; } = "";

            public string hourOfDay { get; set; } = "";

            /// <summary>
            /// Wraps one value as a 1x1 tensor, the shape each model input is bound with.
            /// </summary>
            public TensorFloat TensorizeFloatForInput(float value)
            {
                float[] inputValue = { value };
                long[] TensorShape = { 1, 1 };

                return TensorFloat.CreateFromArray(TensorShape, inputValue);
            }

            public TensorString TensorizeStringForInput(string value)
            {
                string[] inputValue = { value };
                long[] TensorShape = { 1, 1 };

                return TensorString.CreateFromArray(TensorShape, inputValue);
            }
        }

        /// <summary>
        /// Label and the two class probabilities read back from the model.
        /// </summary>
        public class ModelOutput
        {
            public Int64 label { get; set; }
            /// <summary>
            /// Pre-sized to two entries; GenerateOutputs fills index 0 and 1.
            /// </summary>
            public float[] probabilities { get; set; } = new float[2];
        }

        public class ModelEvaluationResult
        {
            public int modelHourOffset { get; set; }
            public ModelInput input { get; set; } = new ModelInput();
            public ModelOutput output { get; set; } = new ModelOutput();
        }

        public class ModelEvaluationOutputResult
        {
            public int modelHourOffset { get; set; }
            public ModelOutput output { get; set; } = new ModelOutput();
        }

        /// <summary>
        /// Loads the model from a file and opens a session on it; a load failure throws out of the
        /// constructor.
        /// </summary>
        public PccModel(string modelPath, int hrOffset)
        {
            this.modelHourOffset = hrOffset;

            //load model and create learning model session
            learningModel = LearningModel.LoadFromFilePath(modelPath);
            learningModelSession = new LearningModelSession(learningModel);
        }

        /// <summary>
        /// Loads the model from a .NET stream by first copying it into an in-memory WinRT stream.
        /// </summary>
        public PccModel(Stream modelStream, int hrOffset)
        {
            this.modelHourOffset = hrOffset;

            // The copy is awaited synchronously, so this constructor blocks until the whole stream
            // is read; the temporary stream is disposed once the model has been loaded from it.
            using (var tempStream = new InMemoryRandomAccessStream())
            {
                //copy data to temp stream
                RandomAccessStream.CopyAsync(modelStream.AsRandomAccessStream(), tempStream).AsTask().GetAwaiter().GetResult();

                //load model from temp stream
                learningModel = LearningModel.LoadFromStream(RandomAccessStreamReference.CreateFromStream(tempStream));
            }

            //create learningmodelsession from learning model
            learningModelSession = new LearningModelSession(learningModel);
        }

        /// <summary>
        /// The caller should pass status lists already sorted by Timestamp, as the evaluator does.
        /// </summary>
        public ModelEvaluationResult EvaluateModel(DateTime currentTime, TimeZoneInfo timeZone, List<DataPoint> acDcStatusData, List<DataPoint> screenStatusData)
        {
            ModelEvaluationResult evalResult = new ModelEvaluationResult();
            evalResult.modelHourOffset = this.modelHourOffset;
            // Built outside the try, so an exception while computing features reaches the caller
            // instead of becoming a null result.
            evalResult.input = GenerateInputs(currentTime, timeZone, acDcStatusData, screenStatusData);

            // Any failure of the model run is logged and turned into a null return; callers must
            // check for null.
            try
            {
                evalResult.output = GenerateOutputs(evalResult.input);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                Trace.WriteLine("ML model could not complete prediction - ML model loading may not be complete");
                evalResult = null;
            }

            return evalResult;
        }

        /// <summary>
        /// With currentTime 12:00 and modelHourOffset 2, the predicted period is 14:00–15:00; t24
        /// becomes -22, the window 14:00–15:00 one day before, and p1t0 the same hour one week
        /// before.
        /// </summary>
        public ModelInput GenerateInputs(DateTime currentTime, TimeZoneInfo timeZone, IEnumerable<DataPoint> acDcStatusData, IEnumerable<DataPoint> screenStatusData)
        {
            ModelInput input = new ModelInput();

            //METRIC OFFSETS
            DateTime offsettime_tprev = currentTime.AddHours(InputOffsetTimeHrs_tPrev - InputPeriodTimeHrs);
            // tprev above ignores modelHourOffset and is always the hour just before currentTime;
            // the windows below all shift with it.
            DateTime offsettime_t23 = currentTime.AddHours(InputOffsetTimeHrs_t23 + modelHourOffset);
            DateTime offsettime_t24 = currentTime.AddHours(InputOffsetTimeHrs_t24 + modelHourOffset);
            DateTime offsettime_yt1 = currentTime.AddHours(InputOffsetTimeHrs_yt1 + modelHourOffset);
            DateTime offsettime_yt24 = currentTime.AddHours(InputOffsetTimeHrs_yt24 + modelHourOffset);
            DateTime offsettime_p1t0 = currentTime.AddHours(InputOffsetTimeHrs_p1t0 + modelHourOffset);
            DateTime offsettime_p1t24 = currentTime.AddHours(InputOffsetTimeHrs_p1t24 + modelHourOffset);
            DateTime offsettime_p2t0 = currentTime.AddHours(InputOffsetTimeHrs_p2t0 + modelHourOffset);
            DateTime offsettime_p2t24 = currentTime.AddHours(InputOffsetTimeHrs_p2t24 + modelHourOffset);

            // Each feature is the fraction of its one-hour window spent on battery, from 0 to 1,
            // computed up to currentTime.
            input.isOnBattery_tprev = PccModel.IsOnBatteryTimeRatio(acDcStatusData, offsettime_tprev, offsettime_tprev.AddHours(InputPeriodTimeHrs), currentTime);
            input.isOnBattery_t23 = PccModel.IsOnBatteryTimeRatio(acDcStatusData, offsettime_t23, offsettime_t23.AddHours(InputPeriodTimeHrs), currentTime);
            input.isOnBattery_t24 = PccModel.IsOnBatteryTimeRatio(acDcStatusData, offsettime_t24, offsettime_t24.AddHours(InputPeriodTimeHrs), currentTime);
            input.isOnBattery_yt1 = PccModel.IsOnBatteryTimeRatio(acDcStatusData, offsettime_yt1, offsettime_yt1.AddHours(InputPeriodTimeHrs), currentTime);
            input.isOnBattery_yt24 = PccModel.IsOnBatteryTimeRatio(acDcStatusData, offsettime_yt24, offsettime_yt24.AddHours(InputPeriodTimeHrs), currentTime);
            input.isOnBattery_p1t0 = PccModel.IsOnBatteryTimeRatio(acDcStatusData, offsettime_p1t0, offsettime_p1t0.AddHours(InputPeriodTimeHrs), currentTime);
            input.isOnBattery_p1t24 = PccModel.IsOnBatteryTimeRatio(acDcStatusData, offsettime_p1t24, offsettime_p1t24.AddHours(InputPeriodTimeHrs), currentTime);
            input.isOnBattery_p2t0 = PccModel.IsOnBatteryTimeRatio(acDcStatusData, offsettime_p2t0, offsettime_p2t0.AddHours(InputPeriodTimeHrs), currentTime);
            input.isOnBattery_p2t24 = PccModel.IsOnBatteryTimeRatio(acDcStatusData, offsettime_p2t24, offsettime_p2t24.AddHours(InputPeriodTimeHrs), currentTime);

            // Screen features use only five of the windows; yt1, yt24, p1t24 and p2t24 have no
            // screen counterpart.
            input.isScreenOff_tprev = PccModel.IsScreenOffTimeRatio(screenStatusData, offsettime_tprev, offsettime_tprev.AddHours(InputPeriodTimeHrs), currentTime);
            input.isScreenOff_t23 = PccModel.IsScreenOffTimeRatio(screenStatusData, offsettime_t23, offsettime_t23.AddHours(InputPeriodTimeHrs), currentTime);
            input.isScreenOff_t24 = PccModel.IsScreenOffTimeRatio(screenStatusData, offsettime_t24, offsettime_t24.AddHours(InputPeriodTimeHrs), currentTime);
            input.isScreenOff_p1t0 = PccModel.IsScreenOffTimeRatio(screenStatusData, offsettime_p1t0, offsettime_p1t0.AddHours(InputPeriodTimeHrs), currentTime);
            input.isScreenOff_p2t0 = PccModel.IsScreenOffTimeRatio(screenStatusData, offsettime_p2t0, offsettime_p2t0.AddHours(InputPeriodTimeHrs), currentTime);

            // Only one of the seven supported zone names reaches the model.
            input.deviceTimezone = PccModel.TimeZoneToModelString(timeZone);

            // Maps days to 1–7 starting on Monday: DayOfWeek gives Monday 1 to Saturday 6, and
            // Sunday, which would be 0, becomes 7.
            if (currentTime.DayOfWeek == DayOfWeek.Sunday)
            {
                input.dayOfWeek = "7";
            }
            else
            {
                input.dayOfWeek = ((int)currentTime.DayOfWeek).ToString();
            }

            // Zero-padded to two digits, e.g. hour 9 becomes "09"; the hour is read from
            // currentTime as passed, without converting it to timeZone.
            input.hourOfDay = currentTime.Hour.ToString("D2");


            return input;
        }

        /// <summary>
        /// Input names must match the model's declared input names; a name the model lacks makes
        /// Bind throw, which EvaluateModel turns into a null result.
        /// </summary>
        public ModelOutput GenerateOutputs(ModelInput input)
        {
            var binding = new LearningModelBinding(learningModelSession);

            binding.Bind("isOnBattery_tprev", input.TensorizeFloatForInput(input.isOnBattery_tprev));
            binding.Bind("isOnBattery_t23", input.TensorizeFloatForInput(input.isOnBattery_t23));
            binding.Bind("isOnBattery_t24", input.TensorizeFloatForInput(input.isOnBattery_t24));
            binding.Bind("isOnBattery_yt24", input.TensorizeFloatForInput(input.isOnBattery_yt24));
            binding.Bind("isOnBattery_yt1", input.TensorizeFloatForInput(input.isOnBattery_yt1));
            binding.Bind("isOnBattery_p1t0", input.TensorizeFloatForInput(input.isOnBattery_p1t0));
            binding.Bind("isOnBattery_p1t24", input.TensorizeFloatForInput(input.isOnBattery_p1t24));
            binding.Bind("isOnBattery_p2t0", input.TensorizeFloatForInput(input.isOnBattery_p2t0));
            binding.Bind("isOnBattery_p2t24", input.TensorizeFloatForInput(input.isOnBattery_p2t24));

            binding.Bind("isScreenOff_tprev", input.TensorizeFloatForInput(input.isScreenOff_tprev));
            binding.Bind("isScreenOff_t23", input.TensorizeFloatForInput(input.isScreenOff_t23));
            binding.Bind("isScreenOff_t24", input.TensorizeFloatForInput(input.isScreenOff_t24));
            binding.Bind("isScreenOff_p1t0", input.TensorizeFloatForInput(input.isScreenOff_p1t0));
            binding.Bind("isScreenOff_p2t0", input.TensorizeFloatForInput(input.isScreenOff_p2t0));

            // The categorical features are bound as string tensors under shorter names than their
            // properties.
            binding.Bind("DeviceTimezone", input.TensorizeStringForInput(input.deviceTimezone));
            binding.Bind("DOW", input.TensorizeStringForInput(input.dayOfWeek));
            binding.Bind("HOD", input.TensorizeStringForInput(input.hourOfDay));

            //evaluate the session and output the results
            var results = learningModelSession.Evaluate(binding, "RunId");

            // The casts throw if the model's outputs are not an Int64 label and a float
            // probabilities tensor.
            var labelResult = (TensorInt64Bit)results.Outputs["label"];
            var probabilitiesResult = (TensorFloat)results.Outputs["probabilities"];

            ModelOutput output = new ModelOutput();
            // Reads the first label and the first two probabilities; a probabilities output with
            // fewer than two values throws here.
            output.label = labelResult.GetAsVectorView().ElementAt(0);
            output.probabilities[0] = probabilitiesResult.GetAsVectorView().ElementAt(0);
            output.probabilities[1] = probabilitiesResult.GetAsVectorView().ElementAt(1);

            return output;
        }

        /// <summary>
        /// Provides a list of time periods that the system was on battery as ratio vs total time period duration.
        /// Results are from 0 to 1 with 1 being was on battery entire time period.
        /// </summary>
        /// <param name="orderedAcDcStatusData"></param>
        /// <param name="periodStart"></param>
        /// <param name="periodEnd"></param>
        /// <param name="currentTime"></param>
        /// <returns></returns>
        public static float IsOnBatteryTimeRatio(IEnumerable<DataPoint> orderedAcDcStatusData, DateTime periodStart, DateTime periodEnd, DateTime currentTime, SYSTEM_POWER_CONDITION initialStatus = DefaultAcDcStatus)
        {
            // Measures time at PoDc; initialStatus is passed through to the parser and defaults to
            // PoDc.
            return DataPointParsing.GetDataValueTimeRatioWithinPeriod(orderedAcDcStatusData, (int)SYSTEM_POWER_CONDITION.PoDc, (int)initialStatus, periodStart, periodEnd, currentTime);
        }

        public static float IsScreenOffTimeRatio(IEnumerable<DataPoint> orderedScreenStatusData, DateTime periodStart, DateTime periodEnd, DateTime currentTime)
        {
            // Measures time at MonitorPowerStatus.Off, always passing DefaultMonitorStatus (On) as
            // the starting status.
            return DataPointParsing.GetDataValueTimeRatioWithinPeriod(orderedScreenStatusData, (int)MonitorPowerStatus.Off, (int)DefaultMonitorStatus, periodStart, periodEnd, currentTime);
        }

        /// <summary>
        /// Numeric ids matching the seven model time-zone strings, with 0 for anything else.
        /// </summary>
        public enum PccTimeZoneIds
        {
            Unidentified = 0,
            GMTStandardTime = 1,
            EasternStandardTime = 2,
            PacificStandardTime = 3,
            CentralStandardTime = 4,
            TokyoStandardTime = 5,
            ChinaStandardTime = 6,
            WestEuropeStandardTime = 7
        }

        public enum PredictionOutput
        {
            acPredicted = 0,
            dcPredicted = 1
        }

        /// <summary>
        /// A null timeZone throws a NullReferenceException at timeZone.Id.
        /// </summary>
        public static string TimeZoneToModelString(TimeZoneInfo timeZone)
        {
            switch (timeZone.Id)
            {
                case timeZone_GMTStandardTime:
                    {
                        return timeZone_GMTStandardTime;
                    }
                case timeZone_EasternStandardTime:
                    {
                        return timeZone_EasternStandardTime;
                    }
                case timeZone_PacificStandardTime:
                    {
                        return timeZone_PacificStandardTime;
                    }
                case timeZone_CentralStandardTime:
                    {
                        return timeZone_CentralStandardTime;
                    }
                case timeZone_TokyoStandardTime:
                    {
                        return timeZone_TokyoStandardTime;
                    }
                case timeZone_ChinaStandardTime:
                    {
                        return timeZone_ChinaStandardTime;
                    }
                case timeZone_WestEuropeStandardTime:
                    {
                        return timeZone_WestEuropeStandardTime;
                    }
                // Unknown zones are sent as GMT so the model always gets one of the seven strings.
                default:
                    {
                        //default to GMT because this can't fail
                        return timeZone_GMTStandardTime;
                    }
            }
        }

        /// <summary>
        /// Turns a model time-zone string back into its PccTimeZoneIds number; strings made by
        /// TimeZoneToModelString never map to Unidentified.
        /// </summary>
        public static int ModelTimezoneStringToId(string modelInputString)
        {
            switch (modelInputString)
            {
                case timeZone_GMTStandardTime:
                    {
                        return (int)PccTimeZoneIds.GMTStandardTime;
                    }
                case timeZone_EasternStandardTime:
                    {
                        return (int)PccTimeZoneIds.EasternStandardTime;
                    }
                case timeZone_PacificStandardTime:
                    {
                        return (int)PccTimeZoneIds.PacificStandardTime;
                    }
                case timeZone_CentralStandardTime:
                    {
                        return (int)PccTimeZoneIds.CentralStandardTime;
                    }
                case timeZone_TokyoStandardTime:
                    {
                        return (int)PccTimeZoneIds.TokyoStandardTime;
                    }
                case timeZone_ChinaStandardTime:
                    {
                        return (int)PccTimeZoneIds.ChinaStandardTime;
                    }
                case timeZone_WestEuropeStandardTime:
                    {
                        return (int)PccTimeZoneIds.WestEuropeStandardTime;
                    }
                default:
                    {
                        // Any string outside the seven names, including null or empty, maps to 0.
                        return (int)PccTimeZoneIds.Unidentified;
                    }
            }
        }

        /// <summary>
        /// The model is disposed before its session.
        /// </summary>
        public void Dispose()
        {
            learningModel.Dispose();
            learningModelSession.Dispose();
        }
    }
}
