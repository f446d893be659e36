/*
 * Checks that the service's Windows event source stores the power state. At start it stores one
 * snapshot of each power manager and power broadcast value, together with the PSU transitions
 * cached in SshInterface. Afterwards it stores simulated power setting changes, power broadcasts
 * and kernel CS entry and exit events as they arrive. Values reads one series sorted by time. The
 * first test changes static state shared by the process (cached transitions, charge percent,
 * monitor status) and sets it back in finally, so that later hosts start from the same values.
 */
using DataSourceLib;
using LadybugCore.Interfaces;
using LadybugCore.Model;
using LadybugCore.Tests;
using SurfaceCommonHeaders;
using SurfaceMLService.Devices;
using Windows.System.Power;
using Xunit;
using static SurfaceMLService.Utilities.Win32API;

namespace SurfaceMLService.Tests
{
    public class WindowsEventTests
    {
        /// <summary>
        /// The values of one series in time order.
        /// </summary>
        private static double[] Values(IStore store, Guid id) => store.Read(id).Cast<DataPoint>().OrderBy(p => p.Timestamp).Select(p => p.Val).ToArray();

        /// <summary>
        /// A cached PSU transition at the given time, in Unix seconds.
        /// </summary>
        private static Battery.PsuTransitionEvent Transition(bool attached, DateTime time) => new Battery.PsuTransitionEvent
        {
            IsPsuAttached = attached ? StandardTypes.StandardBoolStatus.StandardBoolStatusTrue : StandardTypes.StandardBoolStatus.StandardBoolStatusFalse,
            UtcTimeSec = (uint)new DateTimeOffset(time).ToUnixTimeSeconds(),
        };

        [Fact]
        public void PowerSnapshotNotificationsAndCachedPsuTransitionsAreStored()
        {
            DateTime now = DateTime.UtcNow;
            // Filled before the host starts, since the host reads the cached transitions while it
            // starts.
            SshInterface.PsuTransitions.Clear();
            // Two transitions from the last two hours and one from 20 days ago.
            SshInterface.PsuTransitions.AddRange(new[]
            {
                Transition(false, now.AddHours(-2)),
                Transition(true, now.AddHours(-1)),
                Transition(false, now.AddDays(-20)),
            });
            try
            {
                using ServiceHost service = new ServiceHost();
                IStore store = service.Store;

                // Each startup snapshot gives exactly one point.
                Assert.Equal(new double[] { (int)PowerSupplyStatus.Adequate }, Values(store, RequestData.POWER_MANAGER_POWER_SUPPLY_STATUS));
                Assert.Equal(new double[] { 80 }, Values(store, RequestData.POWER_MANAGER_REMAINING_CHARGE_PERCENT));
                Assert.Equal(new double[] { (int)MonitorPowerStatus.On }, Values(store, RequestData.POWER_BROADCAST_MONITOR_STATUS));
                Assert.Equal(new double[] { (int)USER_ACTIVITY_PRESENCE.PowerUserPresent }, Values(store, WindowsEventDataSource.POWER_BROADCAST_GLOBAL_USER_PRESENCE));
                Assert.Equal(new double[] { (int)WindowsEventDataSource.SuspendResumeState.Resume }, Values(store, WindowsEventDataSource.POWER_BROADCAST_APM_SUSPEND_RESUME));
                // the expired transition is left out; the snapshot (AC) comes after the cached ones
                Assert.Equal(new double[] { (int)SYSTEM_POWER_CONDITION.PoDc, (int)SYSTEM_POWER_CONDITION.PoAc, (int)SYSTEM_POWER_CONDITION.PoAc }, Values(store, RequestData.POWER_BROADCAST_ACDC_POWER_SOURCE_STATUS));

                // Changes sent after startup are each stored as a new point of their series.
                SendPowerSettingChange(GUID_MONITOR_POWER_ON, (int)MonitorPowerStatus.Off);
                SendPowerSettingChange(GUID_ACDC_POWER_SOURCE, (int)SYSTEM_POWER_CONDITION.PoDc);
                SendPowerSettingChange(GUID_GLOBAL_USER_PRESENCE, (int)USER_ACTIVITY_PRESENCE.PowerUserNotPresent);
                PowerManager.SetRemainingChargePercent(55);
                SendPowerBroadcast(PBT_APMSUSPEND);
                SendPowerBroadcast(PBT_APMRESUMEAUTOMATIC);

                Assert.Equal((int)MonitorPowerStatus.Off, Values(store, RequestData.POWER_BROADCAST_MONITOR_STATUS).Last());
                // The static accessor reports the new monitor status as well.
                Assert.Equal(MonitorPowerStatus.Off, WindowsEventDataSource.GetMonitorPowerStatus());
                Assert.Equal((int)USER_ACTIVITY_PRESENCE.PowerUserNotPresent, Values(store, WindowsEventDataSource.POWER_BROADCAST_GLOBAL_USER_PRESENCE).Last());
                Assert.Equal(55, Values(store, RequestData.POWER_MANAGER_REMAINING_CHARGE_PERCENT).Last());
                // Three points in order: the startup state, then one for the suspend and one for
                // the automatic resume.
                Assert.Equal(new double[] { 0, 1, 2 }, Values(store, WindowsEventDataSource.POWER_BROADCAST_APM_SUSPEND_RESUME));
                // the resume queried the firmware again: its transitions are stored already
                Assert.Equal(4, Values(store, RequestData.POWER_BROADCAST_ACDC_POWER_SOURCE_STATUS).Length);
                Assert.Equal((int)SYSTEM_POWER_CONDITION.PoDc, Values(store, RequestData.POWER_BROADCAST_ACDC_POWER_SOURCE_STATUS).Last());
            }
            finally
            {
                // Restores the shared state even when an assertion fails.
                SshInterface.PsuTransitions.Clear();
                PowerManager.SetRemainingChargePercent(80);
                SendPowerSettingChange(GUID_MONITOR_POWER_ON, (int)MonitorPowerStatus.On);
            }
        }

        [Fact]
        public void KernelPowerCsEntryAndExitAreParsedAndStored()
        {
            using ServiceHost service = new ServiceHost();
            IStore store = service.Store;

            // Entry with boot id 3 and scenario instance id 500, followed by two exits of the same
            // session.
            Kernel.CsEntry((int)WindowsEventDataSource.CSEnterExitReasons.IdleTimeout, 3, 500);
            Kernel.CsExit((int)WindowsEventDataSource.CSEnterExitReasons.InputKeyboard, 3, 500, complete: false);
            Kernel.CsExit((int)WindowsEventDataSource.CSEnterExitReasons.PowerButton, 3, 500, durationInUs: 1000);

            // Only the second exit carries a sleep duration, so once it is stored both exits have
            // been handled.
            Assert.True(Wait.Until(() => store.Read(WindowsEventDataSource.CS_EXIT_SLEEP_DURATION_IN_US).Any()));
            Assert.Equal(new double[] { 12 }, Values(store, WindowsEventDataSource.CS_ENTRY_REASON));
            Assert.Equal(new double[] { 500 }, Values(store, WindowsEventDataSource.CS_ENTRY_INSTANCE_ID_V2));
            Assert.Equal(new double[] { 3 }, Values(store, WindowsEventDataSource.CS_ENTRY_BOOT_ID));
            // the exit without SleepDurationInUs is skipped
            Assert.Equal(new double[] { 1 }, Values(store, WindowsEventDataSource.CS_EXIT_REASON));
            Assert.Equal(new double[] { 1000 }, Values(store, WindowsEventDataSource.CS_EXIT_DURATION_IN_US));
            Assert.Equal(new double[] { 120 }, Values(store, WindowsEventDataSource.CS_EXIT_ENERGY_DRAIN));
            Assert.Equal(new double[] { 500 }, Values(store, WindowsEventDataSource.CS_EXIT_SLEEP_DURATION_IN_US));
        }
    }
}
