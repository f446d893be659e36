/*
 * Tests the Worker's lifecycle. On startup it stores the power snapshots and one PCC evaluation,
 * and stopping the service saves the store to SmlsDataStore.db in the data folder. A second host
 * on the same folder keeps the first creation marker. Maintenance drops expired points, keeps the
 * creation marker whatever its age, and saves the file.
 */
using LadybugCore.Model;
using LadybugCore.Tests;
using LadybugCore.Services;
using SurfaceMLService.Pcc;
using SurfaceMLService.Utilities;
using Xunit;

namespace SurfaceMLService.Tests
{
    public class WorkerTests
    {
        [Fact]
        public void ServiceStartsEvaluatesPccAndKeepsItsCreationMarker()
        {
            using TraceLines trace = new TraceLines();
            // Not disposed through using: Stop is called directly, and the folder is then reused
            // by a second host.
            ServiceHost service = new ServiceHost();
            // Waits up to 10000 for the PCC evaluation to be logged before stopping.
            Assert.True(Wait.Until(() => trace.Contains("PccDataSource: ModelEvaluationEvent"), 10000));
            var saved = service.Stop();

            DataPoint marker = (DataPoint)saved.Read(Worker.SMLS_DATASTORE_CREATION_MARKER_GUID).Single();
            Assert.NotEmpty(saved.Read(RequestData.POWER_MANAGER_POWER_SUPPLY_STATUS));
            Assert.NotEmpty(saved.Read(RequestData.POWER_MANAGER_REMAINING_CHARGE_PERCENT));
            Assert.NotEmpty(saved.Read(RequestData.POWER_BROADCAST_MONITOR_STATUS));
            Assert.NotEmpty(saved.Read(RequestData.POWER_BROADCAST_ACDC_POWER_SOURCE_STATUS));
            Assert.Single(saved.Read(PccDataManager.PCC_MODEL_EVALUATION_CREATION_MARKER_GUID));
            Assert.Single(saved.Read(PccDataManager.PCC_FW_PREDICTIONS_SENT_GUID));

            // The second host loads the saved store; the same marker timestamp shows it kept the
            // existing marker instead of writing a new one.
            ServiceHost second = new ServiceHost(service.DataFolder);
            var savedAgain = second.Stop();
            Assert.Equal(marker.Timestamp, ((DataPoint)savedAgain.Read(Worker.SMLS_DATASTORE_CREATION_MARKER_GUID).Single()).Timestamp);
            // Deleted by hand because neither host was disposed.
            Directory.Delete(service.DataFolder, true);
        }

        [Fact]
        public void MaintenanceDropsExpiredPointsKeepsTheCreationMarkerAndSaves()
        {
            // One point 30 days old, which maintenance drops, and one 10 days old, which it keeps.
            DateTime expired = DateTime.UtcNow.AddDays(-30), kept = DateTime.UtcNow.AddDays(-10);
            using ServiceHost service = new ServiceHost(ServiceHost.Seed(
                new DataPoint { Id = Worker.SMLS_DATASTORE_CREATION_MARKER_GUID, Timestamp = expired },
                new DataPoint { Id = RequestData.POWER_BROADCAST_MONITOR_STATUS, Val = 0, Timestamp = expired },
                new DataPoint { Id = RequestData.POWER_BROADCAST_MONITOR_STATUS, Val = 1, Timestamp = kept }));
            string file = Path.Combine(service.DataFolder, "SmlsDataStore.db");

            // Runs maintenance now instead of on its timer.
            ServiceHost.Field<TimedEventProcessor>(service.Worker, "dataStoreMaintenance").TriggerAction();

            Assert.True(Wait.Until(() =>
            {
                // the file is locked or partly written while the Worker saves
                try
                {
                    DataStore saved = new DataStore(file);
                    saved.Load();
                    // Done once the earliest saved monitor status is the kept point.
                    return saved.Read(RequestData.POWER_BROADCAST_MONITOR_STATUS).Cast<DataPoint>().Min(p => p.Timestamp) == kept;
                }
                catch (Exception)
                {
                    return false;
                }
            }));
            DataStore saved = new DataStore(file);
            saved.Load();
            // The creation marker survives with its 30-day-old timestamp.
            Assert.Equal(expired, saved.Read(Worker.SMLS_DATASTORE_CREATION_MARKER_GUID).Cast<DataPoint>().Single().Timestamp);
            // The kept seed point plus the monitor status stored at startup.
            Assert.Equal(2, saved.Read(RequestData.POWER_BROADCAST_MONITOR_STATUS).Count());
        }
    }
}
