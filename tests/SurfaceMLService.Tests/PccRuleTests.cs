/*
 * Unit tests of the PCC rules, run without starting the service. They cover PccUtility's
 * conversions between prediction bit masks and firmware byte arrays, its engage criteria and
 * estimated transitions, and its status regions built from protection, AC/DC and charge histories.
 * They also cover PccModel input windows, the model output, time zone mapping, and PccDataManager
 * writing evaluation and analysis points into a DataStore and reading them back. All times are
 * offsets from one fixed instant T, and several expected values depend on its weekday and hour.
 */
using LadybugCore.Model;
using LadybugCore.Services;
using SurfaceMLService.Pcc;
using Xunit;
using static SurfaceMLService.Utilities.Win32API;

namespace SurfaceMLService.Tests
{
    public class PccRuleTests
    {
        /// <summary>
        /// dayOfWeek and hourOfDay expectations below depend on T being a Sunday at 15:00 with UTC
        /// kind.
        /// </summary>
        private static readonly DateTime T = new DateTime(2026, 6, 7, 15, 0, 0, DateTimeKind.Utc); // a Sunday

        /// <summary>
        /// Loads the ONNX model embedded in the Worker assembly. The stream is disposed as soon as
        /// the constructor returns, so PccModel must finish reading it there.
        /// </summary>
        private static PccModel Model(int hourOffset)
        {
            using Stream stream = typeof(Worker).Assembly.GetManifestResourceStream("SurfaceMLService.Models.pcc.onnx");
            return new PccModel(stream, hourOffset);
        }

        /// <summary>
        /// Bit i of the result is hour i of a prediction. For example, (1, 0, 1, 1) gives 1 + 4 + 8
        /// = 13.
        /// </summary>
        private static int Predictions(params int[] bits) => bits.Select((b, i) => b << i).Sum();

        /// <summary>
        /// A predictions-sent point as PccDataManager stores it, with the mask as its value.
        /// </summary>
        private static DataPoint Sent(int predictions, DateTime time) => new DataPoint { Id = PccDataManager.PCC_FW_PREDICTIONS_SENT_GUID, Val = predictions, Timestamp = time };

        [Fact]
        public void PredictionsConvertBetweenIntAndFirmwareBytes()
        {
            // The mask 1 + 4 + 8 + 128 = 141.
            int value = Predictions(1, 0, 1, 1, 0, 0, 0, 1);
            byte[] bytes = PccUtility.IntToFwPredictionByteArray(value);
            // The firmware array has one byte per predicted hour, 24 in all, each 0 or 1 in bit
            // order.
            Assert.Equal(24, bytes.Length);
            Assert.Equal(new byte[] { 1, 0, 1, 1, 0, 0, 0, 1 }, bytes.Take(8));
            Assert.Equal(value, PccUtility.FwPredictionByteArrayToInt(bytes));
            // bytes the firmware array lacks count as set
            Assert.Equal(Predictions(1, 0) | (0xFFFFFF & ~0b11), PccUtility.FwPredictionByteArrayToInt(new byte[] { 1, 0 }));

            Assert.True(PccUtility.IsFwPredictionValueValid(value));
            // The fail, skip and invalid markers must never pass as a real prediction.
            Assert.False(PccUtility.IsFwPredictionValueValid(PccUtility.PredictionSendFailValue));
            Assert.False(PccUtility.IsFwPredictionValueValid(PccUtility.PredictionSendSkipValue));
            Assert.False(PccUtility.IsFwPredictionValueValid(PccUtility.PredictionSendInvalidValue));
        }

        [Fact]
        public void EngageCriteriaFollowTheNextHoursPredictions()
        {
            // Thirty minutes after a prediction made at T, hour 0 of the mask is current. A set
            // bit means on battery, as the following cases show.
            DateTime now = T.AddMinutes(30);
            // AC soon: engaged
            Assert.True(PccUtility.IsPccEngageCriteriaMet(now, Sent(Predictions(1, 0, 1, 1), T)));
            // AC in the current hour engages, even with battery hours around it.
            Assert.True(PccUtility.IsPccEngageCriteriaMet(now, Sent(Predictions(0, 1, 0, 1), T)));
            // on battery for the next hours: basic disengagement
            Assert.False(PccUtility.IsPccEngageCriteriaMet(now, Sent(Predictions(1, 1, 1, 0), T)));
            // enhanced: AC now, battery for the three hours after
            Assert.False(PccUtility.IsPccEngageCriteriaMet(now, Sent(Predictions(0, 1, 1, 1), T)));
            // AC now with only two battery hours after it still engages; three battery hours, as
            // in the case above, do not.
            Assert.True(PccUtility.IsPccEngageCriteriaMet(now, Sent(Predictions(0, 1, 1, 0), T)));
            // the hours come from the time elapsed since the prediction; past the 8 predicted hours it is battery
            Assert.False(PccUtility.IsPccEngageCriteriaMet(T.AddHours(2.5), Sent(Predictions(0, 0, 1, 1, 1, 0), T)));
            // At 8.5 hours, the hour index is 8, past the eight predicted bits, so it counts as
            // battery even though every bit is 0. Likewise, at 2.5 hours the index is 2, where
            // (0,0,1,1,1,0) leaves three battery hours.
            Assert.False(PccUtility.IsPccEngageCriteriaMet(T.AddHours(8.5), Sent(Predictions(0, 0, 0, 0, 0, 0, 0, 0), T)));
            // A failed send holds no prediction and never engages.
            Assert.False(PccUtility.IsPccEngageCriteriaMet(now, Sent(PccUtility.PredictionSendFailValue, T)));
        }

        [Fact]
        public void EstimatedTransitionsFollowTheSentPredictions()
        {
            // A real prediction at T+30 min, then a skip marker at T+40 min.
            List<DataPoint> sent = new List<DataPoint>
            {
                Sent(Predictions(1, 0, 1, 1), T.AddMinutes(30)),
                Sent(PccUtility.PredictionSendSkipValue, T.AddMinutes(40)),
            };
            // The earlier prediction from T-1h is what is in force at T. In its hour 1, every hour
            // ahead is battery, so the span opens disengaged. The T+30 prediction has AC at its
            // hour 1 and engages. The skip at T+40 adds no transition.
            var transitions = PccUtility.GenerateEstimatedPccTransitionEventsFromPredictions(sent, Sent(Predictions(1, 1, 1, 1), T.AddHours(-1)), T, T.AddHours(1));

            Assert.Equal(new[] { (T, (double)PccUtility.PccStatus.pccDisengaged), (T.AddMinutes(30), (double)PccUtility.PccStatus.pccEngaged) },
                transitions.Select(t => (t.Timestamp, t.Val)));
            // With no predictions and no earlier point, the span still gets one entry, disengaged,
            // at its start.
            Assert.Equal((double)PccUtility.PccStatus.pccDisengaged, PccUtility.GenerateEstimatedPccTransitionEventsFromPredictions(new List<DataPoint>(), null, T, T.AddHours(1)).Single().Val);
        }

        [Fact]
        public void StatusRegionsSplitTheSpanAtEachChange()
        {
            // Protection status points before, inside, at the end of and after the span.
            List<DataPoint> protection = new List<DataPoint>
            {
                new DataPoint { Timestamp = T.AddMinutes(-10), Val = 0x0400 },
                new DataPoint { Timestamp = T.AddMinutes(10), Val = 0x0440 },
                new DataPoint { Timestamp = T.AddMinutes(20), Val = 0x0040 },
                new DataPoint { Timestamp = T.AddMinutes(60), Val = 0x0000 },
                new DataPoint { Timestamp = T.AddMinutes(70), Val = 0x0400 },
            };
            // The regions start at the span start with value 0 and are cut at the points at 10 and
            // 20 minutes. The point at 60 coincides with the span end and the one at 70 lies after
            // it, so neither adds a region.
            var pcc = PccUtility.BuildPccStatusRegionsFromProtectionStatusWithinSpan(protection, T, T.AddMinutes(60), 0x0000);
            // Each region is compared as (value, start minutes, end minutes) relative to T.
            Assert.Equal(new[] { (0, 0, 10.0), (1, 10, 20), (0, 20, 60) }, pcc.Select(r => ((int)r.val, (int)(r.start - T).TotalMinutes, (r.end - T).TotalMinutes)));
            var bpm = PccUtility.BuildBpmStatusRegionsFromProtectionStatusWithinSpan(protection, T, T.AddMinutes(60), 0x0000);
            // The BPM status is 1 for both 0x0440 and 0x0040, so the changes at 10 and 20 minutes
            // merge into one region ending at 60.
            Assert.Equal(new[] { (0, 0, 10.0), (1, 10, 60) }, bpm.Select(r => ((int)r.val, (int)(r.start - T).TotalMinutes, (r.end - T).TotalMinutes)));

            List<DataPoint> acDc = new List<DataPoint> { new DataPoint { Timestamp = T.AddMinutes(15), Val = (int)SYSTEM_POWER_CONDITION.PoDc } };
            // Starting on AC, a switch to DC at 15 minutes splits the span into 0 (AC) and 1 (DC).
            var regions = PccUtility.BuildAcDcStatusRegionsWithinSpan(acDc, T, T.AddMinutes(60), (int)SYSTEM_POWER_CONDITION.PoAc);
            Assert.Equal(new[] { (0, 0, 15.0), (1, 15, 60) }, regions.Select(r => ((int)r.val, (int)(r.start - T).TotalMinutes, (r.end - T).TotalMinutes)));

            List<DataPoint> rsoc = new List<DataPoint> { new DataPoint { Timestamp = T.AddMinutes(30), Val = 85 } };
            // Before the only point the region is 0; from its value of 85 at 30 minutes the region
            // is 1.
            var hvt = PccUtility.BuildHvtRsocRegionsWithinSpan(rsoc, T, T.AddMinutes(60), 50);
            Assert.Equal(new[] { (0, 0, 30.0), (1, 30, 60) }, hvt.Select(r => ((int)r.val, (int)(r.start - T).TotalMinutes, (r.end - T).TotalMinutes)));
        }

        [Fact]
        public void ModelInputWindowsMoveWithTheHourOffset()
        {
            // on battery for one hour, 22 to 21 hours before now; AC before and after
            List<DataPoint> acDc = new List<DataPoint>
            {
                new DataPoint { Timestamp = T.AddDays(-20), Val = (int)SYSTEM_POWER_CONDITION.PoAc },
                new DataPoint { Timestamp = T.AddHours(-22), Val = (int)SYSTEM_POWER_CONDITION.PoDc },
                new DataPoint { Timestamp = T.AddHours(-21), Val = (int)SYSTEM_POWER_CONDITION.PoAc },
            };
            // screen off during the last half hour
            List<DataPoint> screen = new List<DataPoint> { new DataPoint { Timestamp = T.AddMinutes(-30), Val = 0 } };
            // A custom +9 hour zone, so the result does not depend on the time zones installed on
            // the machine.
            TimeZoneInfo tokyo = TimeZoneInfo.CreateCustomTimeZone("Tokyo Standard Time", TimeSpan.FromHours(9), "Tokyo", "Tokyo");

            using PccModel offset0 = Model(0), offset1 = Model(1), offset2 = Model(2);
            // The same histories fed to three offsets. Window tN of offset k covers the hour from
            // T+k-N to T+k-N+1. The battery hour T-22 to T-21 is therefore t23 for k = 1 and t24
            // for k = 2, and neither window for k = 0.
            var in0 = offset0.GenerateInputs(T, tokyo, acDc, screen);
            var in1 = offset1.GenerateInputs(T, tokyo, acDc, screen);
            var in2 = offset2.GenerateInputs(T, tokyo, acDc, screen);
            Assert.Equal((0f, 0f), (in0.isOnBattery_t23, in0.isOnBattery_t24));
            Assert.Equal((1f, 0f), (in1.isOnBattery_t23, in1.isOnBattery_t24));
            Assert.Equal((0f, 1f), (in2.isOnBattery_t23, in2.isOnBattery_t24));
            // The screen has been off since T-30 min, so it was off for half of the hour before T.
            Assert.Equal(0.5f, in0.isScreenOff_tprev, 4);
            // AC has been in force since T-21h, so the previous hour shows no battery time.
            Assert.Equal(0f, in0.isOnBattery_tprev);
            Assert.Equal("Tokyo Standard Time", in0.deviceTimezone);
            // Day and hour come from the clock fields of the given time, not shifted by the zone's
            // +9 hours. Sunday gives "7", Monday "1", and hours below ten are padded to two
            // digits, as 05:00 gives "05".
            Assert.Equal("7", in0.dayOfWeek);
            Assert.Equal("15", in0.hourOfDay);
            Assert.Equal("1", offset0.GenerateInputs(T.AddDays(1).AddHours(-10), tokyo, acDc, screen).dayOfWeek);
            Assert.Equal("05", offset0.GenerateInputs(T.AddHours(-10), tokyo, acDc, screen).hourOfDay);

            // the model: on-battery probability is the mean of the isOnBattery inputs
            var output = offset1.GenerateOutputs(in1);
            // Of in1's nine isOnBattery inputs, only t23 is 1, so the probability is 1/9, about
            // 0.1111, and the label is 0.
            Assert.Equal(1f / 9, output.probabilities[1], 4);
            Assert.Equal(0, output.label);
        }

        [Fact]
        public void TimezonesMapToModelStringsAndIds()
        {
            // A known zone id is returned unchanged.
            Assert.Equal("W. Europe Standard Time", PccModel.TimeZoneToModelString(TimeZoneInfo.CreateCustomTimeZone("W. Europe Standard Time", TimeSpan.FromHours(1), "x", "x")));
            // An unknown zone with a zero offset maps to GMT Standard Time.
            Assert.Equal("GMT Standard Time", PccModel.TimeZoneToModelString(TimeZoneInfo.CreateCustomTimeZone("Mars Standard Time", TimeSpan.Zero, "x", "x")));
            Assert.Equal((int)PccModel.PccTimeZoneIds.TokyoStandardTime, PccModel.ModelTimezoneStringToId("Tokyo Standard Time"));
            // Strings the model does not know map to Unidentified.
            Assert.Equal((int)PccModel.PccTimeZoneIds.Unidentified, PccModel.ModelTimezoneStringToId("Mars Standard Time"));
        }

        [Fact]
        public void StoredEvaluationsAndAnalysesReadBack()
        {
            DataStore store = new DataStore();
            using PccModel offset0 = Model(0), offset1 = Model(1);
            // Two managers with versions "2.0" and "1.0" share one store, type id and model list,
            // so version filtering can be tested.
            PccDataManager current = new PccDataManager("2.0", DataSourceDescriptor.PCC_TYPE_ID, store, new List<PccModel> { offset0, offset1 });
            PccDataManager older = new PccDataManager("1.0", DataSourceDescriptor.PCC_TYPE_ID, store, new List<PccModel> { offset0, offset1 });

            // Both models are evaluated at T in UTC with empty AC/DC and screen histories.
            var results = new[] { offset0, offset1 }.Select(m => m.EvaluateModel(T, TimeZoneInfo.Utc, new List<DataPoint>(), new List<DataPoint>())).ToList();
            store.Create(current.GenerateModelEvaluationDataPoints(T, results).ToList());
            // The older version writes its evaluation one hour earlier, so the two evaluations
            // differ in both version and time.
            store.Create(older.GenerateModelEvaluationDataPoints(T.AddHours(-1), results).ToList());

            // Only the "2.0" evaluation at T qualifies, so exactly one is read back.
            var read = current.GetModelEvaluationEventData(T.AddDays(-1), T, getCurrentVersionOnly: true).Single();
            Assert.Equal(T, read.timeStamp);
            // Read results are sorted by hour offset before comparing, so their stored order does
            // not matter.
            Assert.Equal(results.Select(r => (r.modelHourOffset, r.input.isOnBattery_p2t24, r.input.deviceTimezone, r.output.label, r.output.probabilities[1])),
                read.modelEvalResults.OrderBy(r => r.modelHourOffset).Select(r => (r.modelHourOffset, r.input.isOnBattery_p2t24, r.input.deviceTimezone, r.output.label, r.output.probabilities[1])));
            // Without the version filter, both evaluations in the window are returned.
            Assert.Equal(2, current.GetModelEvaluationEventOutputData(T.AddDays(-1), T, getCurrentVersionOnly: false).Count);
            Assert.Equal(T, current.GetLastModelEvaluationTimestamp());

            var analysis = new PccEvaluationAnalyzer.EvaluationAnalysisData
            {
                analysisCreationTime = T.AddHours(2), modelHourOffset = 1, predictionCreationTime = T, predictionPeriodStartTime = T.AddHours(1),
                predictionPeriodEndTime = T.AddHours(2), predictedLabel = 1, predictedProbability0 = 0.25, actualIsOnBatteryRatio = 0.5, labelAccuracy = 0.5, probabilityAccuracy = 0.75,
            };
            // The analysis is written with T+2h as its creation time.
            store.Create(current.GenerateModelEvaluationAnalysisDataPoints(new List<PccEvaluationAnalyzer.EvaluationAnalysisData> { analysis }, T.AddHours(2)).ToList());
            var readAnalysis = current.GetModelEvaluationAnalysisEventData(T, T.AddHours(3), getCurrentVersionOnly: true).Single();
            // predictedLabel is set as 1 and read back as the double 1.0.
            Assert.Equal((1, 1.0, 0.25, 0.5, 0.75), (readAnalysis.modelHourOffset, readAnalysis.predictedLabel, readAnalysis.predictedProbability0, readAnalysis.actualIsOnBatteryRatio, readAnalysis.probabilityAccuracy));
            // The last analyzed time is the creation time passed when the analysis was written.
            Assert.Equal(T.AddHours(2), current.GetLastEvaluationAnalyzedTime());
        }
    }
}
