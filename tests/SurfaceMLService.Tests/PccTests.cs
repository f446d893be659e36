/*
 * Service-level PCC tests on a running ServiceHost, reaching private fields of the worker and PCC
 * source by reflection. The firmware side is steered through static members of SshInterface, which
 * each test restores in finally so later tests see the defaults. EvaluatedBefore runs the service
 * once until it has evaluated, then stops it. It moves PCC's stored points back by a given age in
 * the store file, adds extra points, and saves the file. A second ServiceHost started on that
 * folder then finds an evaluation made in the past, which the analysis and telemetry tests need.
 */
using DataSourceLib.DataSources;
using LadybugCore.Interfaces;
using LadybugCore.Model;
using LadybugCore.Services;
using LadybugCore.Tests;
using SurfaceMLService.Devices;
using SurfaceMLService.Pcc;
using System.Collections.Concurrent;
using System.Diagnostics.Tracing;
using Xunit;
using static SurfaceMLService.Utilities.Win32API;

namespace SurfaceMLService.Tests
{
    public class PccTests
    {
        private static PccDataSource Source(ServiceHost service) => ServiceHost.Field<PccDataSource>(service.Worker, "pccDataSource");

        private static PccDataManager Data(ServiceHost service) => ServiceHost.Field<PccDataManager>(Source(service), "pccDsData");

        /// <summary>
        /// Number of records stored under the id.
        /// </summary>
        private static int Count(IStore store, Guid id) => store.Read(id).Count();

        /// <summary>
        /// Values under the id, oldest first.
        /// </summary>
        private static List<double> Values(IStore store, Guid id) => store.Read(id).Cast<DataPoint>().OrderBy(p => p.Timestamp).Select(p => p.Val).ToList();

        /// <summary>
        /// Runs the service once (PCC evaluates at start), then moves PCC's stored points back in time.
        /// Returns the data folder and the original evaluation time.
        /// </summary>
        private static (string, DateTime) EvaluatedBefore(TimeSpan age, params DataPoint[] extra)
        {
            ServiceHost first = new ServiceHost();
            // Waits for the creation marker of the evaluation made at start.
            Assert.True(Wait.Until(() => Count(first.Store, PccDataManager.PCC_MODEL_EVALUATION_CREATION_MARKER_GUID) == 1));
            // Stopped before the store file is loaded and rewritten, so the service no longer
            // writes to it.
            first.Stop();
            string file = Path.Combine(first.DataFolder, "SmlsDataStore.db");
            DataStore saved = new DataStore(file);
            saved.Load();
            // The evaluation time is read before the shift, so callers get the original time.
            DateTime evaluated = saved.Read(PccDataManager.PCC_MODEL_EVALUATION_CREATION_MARKER_GUID).Cast<DataPoint>().Single().Timestamp;
            // Only data points whose ParentId is the PCC type id are moved back.
            foreach (DataPoint point in saved.Where(r => r is DataPoint && r.ParentId == DataSourceDescriptor.PCC_TYPE_ID).Cast<DataPoint>())
                point.Timestamp -= age;
            // Extra points are added after the shift, so their timestamps stay as given.
            saved.Create(extra.Cast<LadybugCore.Model.Record>().ToList());
            saved.Save(file);
            return (first.DataFolder, evaluated);
        }

        [Fact]
        public void EvaluationsAreSentToFirmwareAndStored()
        {
            using ServiceHost service = new ServiceHost();
            IStore store = service.Store;
            PccModelEvaluator evaluator = ServiceHost.Field<PccModelEvaluator>(Source(service), "modelEvaluator");
            try
            {
                // The evaluation made at start stores one predictions-sent point.
                Assert.True(Wait.Until(() => Count(store, PccDataManager.PCC_FW_PREDICTIONS_SENT_GUID) == 1));
                var evaluation = Data(service).GetModelEvaluationEventOutputData(DateTime.MinValue, DateTime.UtcNow, true).Single();
                // Eight models evaluate at once, one for each hour offset from 0 to 7.
                Assert.Equal(Enumerable.Range(0, 8), evaluation.modelOutputResults.Select(r => r.modelHourOffset).OrderBy(o => o));
                byte[] sent = SshInterface.LastPccPredictionUpdate;
                // The firmware byte at each hour offset is that model's label.
                Assert.All(evaluation.modelOutputResults, r => Assert.Equal(r.output.label, sent[r.modelHourOffset]));
                Assert.Equal(sent, SmfInterface.LastPccPredictionUpdate);
                // The stored value is the sent byte array packed back into an int.
                Assert.Equal(PccUtility.FwPredictionByteArrayToInt(sent), Values(store, PccDataManager.PCC_FW_PREDICTIONS_SENT_GUID).Single());
                Assert.Equal(DataSourceDescriptor.PCC_TYPE_ID, store.Read(PccDataManager.PCC_MODEL_EVALUATION_CREATION_MARKER_GUID).Single().ParentId);
                Assert.Contains(ServiceHost.Field<IStore>(service.Worker, "metaStore").Where(r => r is DataItemMeta), m => m.ParentId == DataSourceDescriptor.PCC_TYPE_ID);

                // the firmware refuses: -1; PCC disabled in the firmware: sending is skipped, -2
                SshInterface.AcceptPccPredictionUpdate = false;
                evaluator.TriggerImmediateModelEvaluation();
                Assert.True(Wait.Until(() => Count(store, PccDataManager.PCC_FW_PREDICTIONS_SENT_GUID) == 2));
                SshInterface.AcceptPccPredictionUpdate = true;
                SshInterface.PccExtInfo = new SshInterface.TcBatteryData_PccExtInfo { featureSupported = 1, featureEnabled = 0 };
                evaluator.TriggerImmediateModelEvaluation();
                Assert.True(Wait.Until(() => Count(store, PccDataManager.PCC_FW_PREDICTIONS_SENT_GUID) == 3));
                // Skip(1) drops the successful value from start, leaving the -1 and -2 of the
                // refused and skipped sends.
                Assert.Equal(new double[] { -1, -2 }, Values(store, PccDataManager.PCC_FW_PREDICTIONS_SENT_GUID).Skip(1));
                // An evaluation marker is stored for each evaluation, including those whose send
                // failed or was skipped.
                Assert.Equal(3, Count(store, PccDataManager.PCC_MODEL_EVALUATION_CREATION_MARKER_GUID));

                // a PSU change asks the evaluator for a deferred evaluation
                int psuUpdates = 0;
                Data(service).PsuStatusUpdated += () => psuUpdates++;
                SendPowerSettingChange(GUID_ACDC_POWER_SOURCE, (int)SYSTEM_POWER_CONDITION.PoDc);
                // Checked at once without waiting, so the event is expected to be raised during
                // SendPowerSettingChange.
                Assert.Equal(1, psuUpdates);
            }
            finally
            {
                // Restores the accepting firmware and an enabled PCC feature for tests that
                // follow.
                SshInterface.AcceptPccPredictionUpdate = true;
                SshInterface.PccExtInfo = new SshInterface.TcBatteryData_PccExtInfo { featureSupported = 1, featureEnabled = 1 };
            }
        }

        [Fact]
        public void BatteryProtectionStatusIsStoredWhenItChanges()
        {
            using ServiceHost service = new ServiceHost();
            IStore store = service.Store;
            Timer poller = ServiceHost.Field<Timer>(Source(service), "BatteryDataGatherPoller");
            try
            {
                // The status read at start is stored once.
                Assert.True(Wait.Until(() => Count(store, PccDataManager.PCC_BAT_PROTECTION_STATUS_GUID) == 1));
                // Change with a zero due time makes the poller run right away.
                poller.Change(0, 600000);
                Thread.Sleep(100);
                // An unchanged status read again adds no point.
                Assert.Equal(1, Count(store, PccDataManager.PCC_BAT_PROTECTION_STATUS_GUID));

                SshInterface.ProtectionStatus = 0x0401;
                poller.Change(0, 600000);
                Assert.True(Wait.Until(() => Count(store, PccDataManager.PCC_BAT_PROTECTION_STATUS_GUID) == 2));
                // Points are stored oldest first: the status read at start, then the new one.
                Assert.Equal(new double[] { 0x0001, 0x0401 }, Values(store, PccDataManager.PCC_BAT_PROTECTION_STATUS_GUID));
            }
            finally
            {
                // Restores the status read at start for tests that follow.
                SshInterface.ProtectionStatus = 0x0001;
            }
        }

        [Fact]
        public void EndedPredictionHoursAreAnalysedOnce()
        {
            // on battery since 4 hours before the evaluation, which is moved 3 hours back
            DateTime evaluated = DateTime.UtcNow;
            (string folder, DateTime original) = EvaluatedBefore(TimeSpan.FromHours(3), new DataPoint
            {
                Id = RequestData.POWER_BROADCAST_ACDC_POWER_SOURCE_STATUS,
                Val = (int)SYSTEM_POWER_CONDITION.PoDc,
                Timestamp = evaluated.AddHours(-7),
            });
            using ServiceHost service = new ServiceHost(folder);
            IStore store = service.Store;
            // Reached by reflection to start an analysis pass on demand.
            PccEvaluationAnalyzer analyzer = ServiceHost.Field<PccEvaluationAnalyzer>(Source(service), "pccAnalysis");

            analyzer.TriggerImmediateEvaluationAnalysis();
            Assert.True(Wait.Until(() => Count(store, PccDataManager.PCC_LAST_EVALUATION_ANALYZED_MARKER_GUID) == 1));
            var analyses = Data(service).GetModelEvaluationAnalysisEventData(DateTime.MinValue, DateTime.UtcNow, true);
            // Hour k of an evaluation spans k to k+1 hours after it. With the evaluation moved
            // three hours back, the hours of offsets 0 to 2 have ended by now and offset 3's has
            // not.
            Assert.Equal(new[] { 0, 1, 2 }, analyses.Select(a => a.modelHourOffset).OrderBy(o => o));
            Assert.All(analyses, a =>
            {
                // The creation time equals the moved evaluation time; a 1 ms tolerance allows for
                // the saved and reloaded timestamp.
                Assert.Equal(original.AddHours(-3), a.predictionCreationTime, TimeSpan.FromMilliseconds(1));
                // The DC point at roughly seven hours ago covers every analysed hour, so each is
                // fully on battery.
                Assert.Equal(1, a.actualIsOnBatteryRatio, 3);
                Assert.Equal(1 - Math.Abs(a.predictedLabel - a.actualIsOnBatteryRatio), a.labelAccuracy, 6);
                Assert.Equal(1 - Math.Abs(a.predictedProbability0 - (1 - a.actualIsOnBatteryRatio)), a.probabilityAccuracy, 6);
            });
            // The latest analysed hour is offset 2's, ending at original-3h+3h, which is the
            // original evaluation time.
            Assert.Equal(original, Data(service).GetLastEvaluationAnalyzedTime());

            analyzer.TriggerImmediateEvaluationAnalysis();
            Assert.True(Wait.Until(() => Count(store, PccDataManager.PCC_LAST_EVALUATION_ANALYZED_MARKER_GUID) == 2));
            // A second pass stores its marker but adds no analysis, because each ended hour is
            // analysed only once.
            Assert.Equal(3, Data(service).GetModelEvaluationAnalysisEventData(DateTime.MinValue, DateTime.UtcNow, true).Count);
        }

        [Fact]
        public void TelemetryOfAPassedPeriodIsWrittenWithFirmwareStateAndMarked()
        {
            (string folder, DateTime original) = EvaluatedBefore(TimeSpan.FromHours(20));
            // The last telemetry push lies 25 hours before the original evaluation, which itself
            // is moved 20 hours back.
            DateTime lastPush = original.AddHours(-25);
            DataStore seeded = new DataStore(Path.Combine(folder, "SmlsDataStore.db"));
            seeded.Load();
            // The marker is added to the saved store before the service loads it.
            seeded.Create(new DataPoint { Id = PccDataManager.PCC_TELEMETRY_PUSH_MARKER_GUID, Timestamp = lastPush });
            seeded.Save(Path.Combine(folder, "SmlsDataStore.db"));

            using ServiceHost service = new ServiceHost(folder);
            using SourceListener listener = new SourceListener(PccTelemetryManager.PCC_TELEMETRY_EVENT_SOURCE_NAME);
            ServiceHost.Field<PccTelemetryManager>(Source(service), "pccTelemetryManager").TriggerImmediateTelemetryBuild();
            // A telemetry build stores a second push marker, after the seeded one.
            Assert.True(Wait.Until(() => Count(service.Store, PccDataManager.PCC_TELEMETRY_PUSH_MARKER_GUID) == 2));

            EventWrittenEventArgs general = listener.Events.Single(e => e.EventName == "PccTelemetryGeneral");
            Assert.True((bool)SourceListener.Field(general, "pccIsEnabled"));
            Assert.False((bool)SourceListener.Field(general, "pccIsPaused"));
            var period = (IDictionary<string, object>)((IEnumerable<object>)SourceListener.Field(general, "pccEvaluationPeriodData")).Single();
            // The reported period starts at the seeded push time.
            Assert.Equal(lastPush, (DateTime)period["periodStartTimeUtc"]);
            // the next telemetry starts where this period ended
            Assert.Equal(lastPush.AddDays(1), Data(service).GetLastTelemetryPushTime());
            // One accuracy entry for each of the eight models.
            Assert.Equal(8, ((IEnumerable<object>)period["modelAccuracyData"]).Count());

            EventWrittenEventArgs extended = listener.Events.Single(e => e.EventName == "PccTelemetryExtended");
            var extendedPeriod = (IDictionary<string, object>)((IEnumerable<object>)SourceListener.Field(extended, "extendedTelemetryPeriodData")).Single();
            var prediction = (IDictionary<string, object>)((IEnumerable<object>)extendedPeriod["modelPredictionData"]).Single();
            // The evaluation inside the period is the one moved 20 hours back.
            Assert.Equal(original.AddHours(-20), (DateTime)prediction["predictionCreationTimeUtc"]);
            var models = ((IEnumerable<object>)prediction["modelEvaluationData"]).Cast<IDictionary<string, object>>().ToList();
            Assert.Equal(8, models.Count);
            // before the evaluation: on battery (the default) with the screen on
            Assert.All(models, m => Assert.Equal(0f, (float)m["isScreenOff_tprev"]));
            Assert.All(models, m => Assert.True((float)m["isOnBattery_tprev"] > 0.99f));
            // At least one estimated PCC transition is reported for the period.
            Assert.NotEmpty((IEnumerable<object>)extendedPeriod["estimatedPccTransitionEvents"]);
        }
    }
}
