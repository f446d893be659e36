/*
 * Runs the predictive hibernate data source end to end inside an in-process service host.
 * Simulated kernel CS entry and exit events land in the live store. The source evaluates its model
 * on qualifying entries, the analyzer matches stored evaluations with their exits, and the
 * telemetry manager writes a period and marks the push. The helpers reach private fields by
 * reflection, so they depend on the field names used in the worker and the source. That work runs
 * off the test thread, so each step first waits with Wait.Until on a marker count in the store and
 * only then reads the results.
 */
using DataSourceLib;
using DataSourceLib.DataSources;
using LadybugCore.Interfaces;
using LadybugCore.Model;
using LadybugCore.Tests;
using SurfaceMLService.PredictiveHibernate;
using SurfaceMLService.Utilities;
using System.Collections.Concurrent;
using System.Diagnostics.Tracing;
using Xunit;
using static DataSourceLib.WindowsEventDataSource;
using static SurfaceMLService.Utilities.Win32API;

namespace SurfaceMLService.Tests
{
    public class PredictiveHibernateTests
    {
        /// <summary>
        /// Scheme, subgroup and setting GUIDs passed to PowerReadDCValueIndex, used only to check
        /// that the hibernate timeout on DC keeps its value after a prediction.
        /// </summary>
        private static readonly Guid SCHEME_BALANCED = new Guid("381b4222-f694-41f0-9685-ff5bb260df2e");
        private static readonly Guid SLEEP_SUBGROUP = new Guid("238C9FA8-0AAD-41ED-83F4-97BE242C8F20");
        private static readonly Guid HIBERNATE_TIMEOUT = new Guid("9D7815A6-7EE4-497E-8888-515A05F02364");

        /// <summary>
        /// Looks the source up through the worker's private field by name; the other helpers go
        /// through it, so renaming that field breaks them all.
        /// </summary>
        private static PredictiveHibernateDataSource Source(ServiceHost service) => ServiceHost.Field<PredictiveHibernateDataSource>(service.Worker, "predictiveHibernateDataSource");

        /// <summary>
        /// The data manager held by the source; evaluations, analyses and the telemetry push time
        /// are all read through it.
        /// </summary>
        private static PredictiveHibernateDataManager Data(ServiceHost service) => ServiceHost.Field<PredictiveHibernateDataManager>(Source(service), "predictiveHibernateDsData");

        /// <summary>
        /// Counts the records of one id; the tests use marker ids as counters of finished work.
        /// </summary>
        private static int Count(IStore store, Guid id) => store.Read(id).Count();

        /// <summary>
        /// All stored evaluations up to now, sorted by evaluation time so that Last() is the newest
        /// one.
        /// </summary>
        private static List<PredictiveHibernateModelEvaluator.ModelEvaluationEventData> Evaluations(ServiceHost service)
            => Data(service).GetModelEvaluationEventData(DateTime.MinValue, DateTime.UtcNow, true).OrderBy(e => e.evalTimestampUtc).ToList();

        [Fact]
        public void CsEntryIsEvaluatedFromTheStoreAndStored()
        {
            // the user has been away for 8 days: every IsUserActive window is inactive
            using ServiceHost service = new ServiceHost(ServiceHost.Seed(new DataPoint
            {
                Id = POWER_BROADCAST_GLOBAL_USER_PRESENCE,
                Val = (int)USER_ACTIVITY_PRESENCE.PowerUserNotPresent,
                Timestamp = DateTime.UtcNow.AddDays(-8),
            }));
            using TraceLines trace = new TraceLines();
            IStore store = service.Store;
            Guid marker = PredictiveHibernateDataManager.PREDICTIVE_HIBERNATE_MODEL_EVALUATION_CREATION_MARKER_GUID;

            // An idle-timeout entry with boot id 9 and scenario instance id 100; the capacities
            // passed here come back below as the model's entry battery inputs.
            Kernel.CsEntry((int)CSEnterExitReasons.IdleTimeout, 9, 100, remainingCapacity: 30000, fullCapacity: 60000);
            // The evaluation runs on another thread; one creation marker in the store means one
            // evaluation was stored.
            Assert.True(Wait.Until(() => Count(store, marker) == 1));

            var evaluation = Evaluations(service).Single();
            Assert.Equal(PredictiveHibernateModelEvaluator.ModelEvaluationType.CsEntry, evaluation.modelEvaluationType);
            Assert.Equal(9, evaluation.csEnterReasonData.BootId);
            Assert.Equal(100, evaluation.csEnterReasonData.ScenarioInstanceIdV2);
            Assert.Equal(30000, evaluation.modelEvalResults.input.entryBatteryRemainingCapacity);
            Assert.Equal(60000, evaluation.modelEvalResults.input.entryBatteryFullCapacity);
            // 10800 seconds is three hours; it equals the DC hibernate timeout read back from the
            // power settings further down.
            Assert.Equal(10800, evaluation.modelEvalResults.input.hibernateTimeoutSettingInSec);
            Assert.Equal(5, evaluation.modelEvalResults.input.hibernateBudgetPercentage);
            Assert.Equal("Surface Laptop 7th Edition", evaluation.modelEvalResults.input.productName);
            Assert.True(evaluation.modelEvalResults.input.isPowerSourceAc);
            // (the first window may hold the present user of the snapshot at start, when it ends at this minute)
            Assert.DoesNotContain(true, evaluation.modelEvalResults.input.isUserActive.Cast<bool>().Skip(1));
            // Every isOnAc window must hold true.
            Assert.DoesNotContain(false, evaluation.modelEvalResults.input.isOnAc.Cast<bool>());
            Assert.Equal(1, evaluation.modelEvalResults.output.label);
            // Label 1 is the hibernate prediction; 58f / 59 is about 0.983, the lowest probability
            // of class 1 this input may give.
            Assert.True(evaluation.modelEvalResults.output.probabilities[1] >= 58f / 59);
            // The evaluation marker is parented to this source's id, so the source itself wrote
            // it.
            Assert.Equal(Source(service).SourceId, store.Read(marker).Single().ParentId);
            // The worker's meta store must also hold a DataItemMeta whose parent is the source.
            Assert.Contains(ServiceHost.Field<IStore>(service.Worker, "metaStore").Where(r => r is DataItemMeta), m => m.ParentId == Source(service).SourceId);

            // hibernation predicted, but the hibernate action is off: the power setting stays
            Assert.True(trace.Contains("hibernation predicted, but hibernate action not enabled"));
            // Copied into locals because PowerReadDCValueIndex takes the GUIDs by ref.
            Guid scheme = SCHEME_BALANCED, subgroup = SLEEP_SUBGROUP, setting = HIBERNATE_TIMEOUT;
            // Reads the DC value of the balanced scheme's hibernate timeout; still 10800 means the
            // prediction did not rewrite the setting.
            PowerReadDCValueIndex(IntPtr.Zero, ref scheme, ref subgroup, ref setting, out uint timeout);
            Assert.Equal(10800u, timeout);

            // a user wake is skipped; the reduced-session reasons give an RsEntry evaluation
            Kernel.CsEntry((int)CsEntryReasons.UserActivityWake, 9, 101);
            // With the user wake skipped, the marker count goes from 1 to 2 while three entries
            // are stored.
            Kernel.CsEntry((int)CsEntryReasons.ReducedSessionDisplay, 9, 102);
            Assert.True(Wait.Until(() => Count(store, marker) == 2));
            // All three entries are stored as CS entry reasons, including the one that was not
            // evaluated.
            Assert.Equal(3, Count(store, CS_ENTRY_REASON));
            Assert.Equal(PredictiveHibernateModelEvaluator.ModelEvaluationType.RsEntry, Evaluations(service).Last().modelEvaluationType);
            Assert.Equal(102, Evaluations(service).Last().csEnterReasonData.ScenarioInstanceIdV2);

            // disposed, the source evaluates no more (the exit, handled after the entry, marks the entry's handlers done)
            Source(service).Dispose();
            // Counts the evaluation starts so far; after disposal this count must not grow.
            int started = trace.Lines.Count(l => l.Contains("EvaluateModel: start"));
            Kernel.CsEntry((int)CSEnterExitReasons.IdleTimeout, 9, 103);
            Kernel.CsExit((int)CSEnterExitReasons.InputKeyboard, 9, 103);
            // Waiting for the exit to be stored also shows that the entry before it was handled,
            // so the unchanged start count is meaningful.
            Assert.True(Wait.Until(() => Count(store, CS_EXIT_REASON) == 1));
            Assert.Equal(started, trace.Lines.Count(l => l.Contains("EvaluateModel: start")));
        }

        [Fact]
        public void EvaluationsAreMatchedWithTheirExitAndAnalysedOnce()
        {
            using ServiceHost service = new ServiceHost();
            IStore store = service.Store;
            // The analyzer is a private field of the source; triggering it runs an analysis pass
            // at once.
            PredictiveHibernateEvaluationAnalyzer analyzer = ServiceHost.Field<PredictiveHibernateEvaluationAnalyzer>(Source(service), "phAnalyzer");
            Guid evaluations = PredictiveHibernateDataManager.PREDICTIVE_HIBERNATE_MODEL_EVALUATION_CREATION_MARKER_GUID;
            Guid analyses = PredictiveHibernateDataManager.PREDICTIVE_HIBERNATE_ANALYSIS_CREATION_MARKER_GUID;
            // Stored analyses sorted by creation time.
            List<PredictiveHibernateEvaluationAnalyzer.EvaluationAnalysisData> Analyses()
                => Data(service).GetModelEvaluationAnalysisEventData(DateTime.MinValue, DateTime.UtcNow, true).OrderBy(a => a.analysisCreationTime).ToList();
            // Triggers a pass and waits until the store holds the given total of analysis markers.
            void Analyse(int expected)
            {
                analyzer.TriggerImmediateEvaluationAnalysis();
                Assert.True(Wait.Until(() => Count(store, analyses) == expected));
            }

            // a CS session that ends in hibernate
            Kernel.CsEntry((int)CSEnterExitReasons.IdleTimeout, 4, 10);
            Assert.True(Wait.Until(() => Count(store, evaluations) == 1));
            // An exit with the same boot and instance ids matches the entry; Hibernate is its
            // reason.
            Kernel.CsExit((int)CSEnterExitReasons.Hibernate, 4, 10, durationInUs: 1000);
            Assert.True(Wait.Until(() => Count(store, CS_EXIT_REASON) == 1));
            Analyse(1);
            var first = Analyses().Single();
            Assert.True(first.matchedCsExitEventFound);
            Assert.True(first.actualDidHibernateOrShutdown);
            Assert.Equal(10, first.predictionScenarioInstanceIdV2);
            // The session did hibernate, so the actual label is 1: a predicted label of 1 scores
            // 1.0 and a label of 0 scores 0.0, compared to six decimals.
            Assert.Equal(1.0 - Math.Abs(first.predictedLabel - 1), first.labelAccuracy, 6);
            // With the actual outcome hibernate, a class-0 probability of 0.2 scores 0.8.
            Assert.Equal(1.0 - Math.Abs(first.predictedProbability0), first.probabilityAccuracy, 6);
            // The last analyzed time moves to the timestamp of the evaluation just analysed.
            Assert.Equal(Evaluations(service).Single().evalTimestampUtc, Data(service).GetLastEvaluationAnalyzedTime());

            // analysed once only
            analyzer.TriggerImmediateEvaluationAnalysis();
            // No new marker is expected, so the test sleeps instead of waiting for a count.
            Thread.Sleep(200);
            Assert.Equal(1, Count(store, analyses));

            // a CS session that leads into restricted standby waits for the RS session, then both are combined
            Kernel.CsEntry((int)CSEnterExitReasons.IdleTimeout, 4, 20);
            Assert.True(Wait.Until(() => Count(store, evaluations) == 2));
            // This exit leads into restricted standby, so the analysis of session 20 waits and the
            // analysis count stays at 1.
            Kernel.CsExit((int)CSEnterExitReasons.RestrictedStandbyBatteryDrain, 4, 20, durationInUs: 1000);
            Assert.True(Wait.Until(() => Count(store, CS_EXIT_REASON) == 2));
            analyzer.TriggerImmediateEvaluationAnalysis();
            Thread.Sleep(200);
            Assert.Equal(1, Count(store, analyses));

            // The RS entry's instance id is the CS session's id plus the increment constant, which
            // links it to session 20.
            Kernel.CsEntry((int)CSEnterExitReasons.RestrictedStandbyBatteryDrain, 4, 20 + RS_ENTRY_SCENARIOINSTANCEIDV2_INCREMENT);
            Assert.True(Wait.Until(() => Count(store, evaluations) == 3));
            Kernel.CsExit((int)CSEnterExitReasons.SleepHibernateShutdown, 4, 20 + RS_ENTRY_SCENARIOINSTANCEIDV2_INCREMENT, durationInUs: 3000);
            Assert.True(Wait.Until(() => Count(store, CS_EXIT_REASON) == 3));
            // Two new analyses, for a total of 3: one for the CS evaluation of session 20 and one
            // for the RS entry's own evaluation.
            Analyse(3);
            // The combined analysis keeps the CS session's instance id, 20.
            var combined = Analyses().Single(a => a.predictionScenarioInstanceIdV2 == 20);
            Assert.True(combined.matchedRsEntryAndExitEventsFound);
            Assert.Equal((int)CSEnterExitReasons.SleepHibernateShutdown, combined.matchedRsExitEventReason);
            // 4000 is the 1000 microseconds of the CS exit plus the 3000 of the RS exit.
            Assert.Equal(4000, combined.durationInUs);
            // a shutdown counts as hibernate or shutdown
            Assert.True(combined.actualDidHibernateOrShutdown);

            // an evaluation without its exit stays waiting
            Kernel.CsEntry((int)CSEnterExitReasons.IdleTimeout, 4, 30);
            // A fourth evaluation with no exit sent for it.
            Assert.True(Wait.Until(() => Count(store, evaluations) == 4));
            analyzer.TriggerImmediateEvaluationAnalysis();
            Thread.Sleep(200);
            // Still 3 analyses: the pass leaves the unmatched evaluation alone.
            Assert.Equal(3, Count(store, analyses));
            // One last-analyzed marker from each pass that analysed something; the pass over the
            // waiting evaluation wrote none.
            Assert.Equal(2, Count(store, PredictiveHibernateDataManager.PREDICTIVE_HIBERNATE_LAST_EVALUATION_ANALYZED_MARKER_GUID));
        }

        [Fact]
        public void TelemetryOfAPassedPeriodIsWrittenAndMarked()
        {
            // The last push was 25 hours ago, so one full day-long period has ended since then.
            DateTime lastPush = DateTime.UtcNow.AddHours(-25);
            using ServiceHost service = new ServiceHost(ServiceHost.Seed(new DataPoint
            {
                Id = PredictiveHibernateDataManager.PREDICTIVE_HIBERNATE_TELEMETRY_PUSH_MARKER_GUID,
                Timestamp = lastPush,
            }));
            using SourceListener listener = new SourceListener(PredictiveHibernateTelemetryManager.PREDICTIVE_HIBERNATE_TELEMETRY_EVENT_SOURCE_NAME);
            // The telemetry manager is a private field of the source.
            PredictiveHibernateTelemetryManager telemetry = ServiceHost.Field<PredictiveHibernateTelemetryManager>(Source(service), "phTelemetryManager");

            // The processor that uploads the cached telemetry; triggering it pushes whatever the
            // build has cached.
            TimedEventProcessor uploader = ServiceHost.Field<TimedEventProcessor>(telemetry, "telemetryCacheUploader");

            // Builds the telemetry now instead of waiting for its timer.
            telemetry.TriggerImmediateTelemetryBuild();
            Assert.True(Wait.Until(() =>
            {
                // Each try uploads, then waits briefly (bound 100) for a second push marker beside
                // the seeded one; the outer wait repeats this until the build has cached something
                // to push.
                uploader.TriggerAction();
                return Wait.Until(() => service.Store.Read(PredictiveHibernateDataManager.PREDICTIVE_HIBERNATE_TELEMETRY_PUSH_MARKER_GUID).Count() == 2, 100);
            }));

            EventWrittenEventArgs general = listener.Events.Single(e => e.EventName == "General");
            // The "General" event must carry the creation time of the data store.
            DateTime created = service.Store.Read(Worker.SMLS_DATASTORE_CREATION_MARKER_GUID).Cast<DataPoint>().Single().Timestamp;
            Assert.Equal(created, (DateTime)SourceListener.Field(general, "dataStoreCreationTimeUtc"));
            var periods = (IEnumerable<object>)SourceListener.Field(general, "evaluationPeriodData");
            // One period only.
            var period = (IDictionary<string, object>)periods.Single();
            Assert.Equal(lastPush, (DateTime)period["periodStartTimeUtc"]);
            // The period is one day long from the last push; 25 hours back, it ended an hour ago.
            Assert.Equal(lastPush.AddDays(1), (DateTime)period["periodEndTimeUtc"]);
            // the next telemetry starts where this period ended
            Assert.Equal(lastPush.AddDays(1), Data(service).GetLastTelemetryPushTime());
        }
    }
}
