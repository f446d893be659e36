/*
 * Raises Kernel-Power enter and exit events through TraceEventSession.RaiseProviderEvent, using
 * the provider and event ids that WindowsEventDataSource defines and the payload field names as
 * the events carry them. Tests can then drive that source as if Windows had written the events.
 * Both methods take the reason, boot id and ScenarioInstanceIdV2, so a test can pair an exit with
 * its entry.
 */
using DataSourceLib;
using Microsoft.Diagnostics.Tracing.Session;

namespace SurfaceMLService.Tests
{
    /// <summary>
    /// Kernel-Power events raised on the ETW stand-in, as Windows writes them.
    /// </summary>
    public static class Kernel
    {
        /// <summary>
        /// The default capacities describe a battery at 40000 of 50000, that is 80 percent, on
        /// entry.
        /// </summary>
        public static void CsEntry(int reason, int bootId, long scenarioInstanceIdV2, int remainingCapacity = 40000, int fullCapacity = 50000)
        {
            // The older ScenarioInstanceId field holds only the low byte of the V2 id: 300 becomes
            // 44.
            TraceEventSession.RaiseProviderEvent(WindowsEventDataSource.KERNEL_POWER_LOCAL_PROVIDER_GUID, WindowsEventDataSource.KERNEL_POWER_LOCAL_CS_ENTER_REASON_ID, DateTime.Now,
                new Dictionary<string, object>
                {
                    { "Reason", reason },
                    { "LidOpenState", true },
                    { "ExternalMonitorConnectedState", false },
                    { "ScenarioInstanceId", (byte)scenarioInstanceIdV2 },
                    { "BatteryRemainingCapacityOnEnter", remainingCapacity },
                    { "BatteryFullChargeCapacityOnEnter", fullCapacity },
                    { "ScenarioInstanceIdV2", scenarioInstanceIdV2 },
                    { "BootId", bootId },
                });
        }

        /// <summary>
        /// The default durationInUs of 3600000000 microseconds is one hour.
        /// </summary>
        public static void CsExit(int reason, int bootId, long scenarioInstanceIdV2, long durationInUs = 3600000000, bool complete = true)
        {
            Dictionary<string, object> payload = new Dictionary<string, object>
            {
                { "Reason", reason },
                { "ScenarioInstanceIdV2", scenarioInstanceIdV2 },
                { "BootId", bootId },
                { "DurationInUs", durationInUs },
                { "EnergyDrain", 120 },
                { "ScreenOffDurationInUs", durationInUs },
            };
            // With complete false, the payload has no SleepDurationInUs field at all. Otherwise
            // sleep is half the duration: 1800000000 for the default hour.
            if (complete)
                payload["SleepDurationInUs"] = durationInUs / 2;
            TraceEventSession.RaiseProviderEvent(WindowsEventDataSource.KERNEL_POWER_LOCAL_PROVIDER_GUID, WindowsEventDataSource.KERNEL_POWER_LOCAL_CS_EXIT_REASON_ID, DateTime.Now, payload);
        }
    }
}
