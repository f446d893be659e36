// Stand-in for the Windows host's power status (Windows.System.Power.PowerManager): a Surface on its charger.
// A test's own call (SetPowerSupplyStatus, SetRemainingChargePercent) changes it.
using System;

namespace Windows.System.Power
{
    public enum PowerSupplyStatus
    {
        NotPresent = 0,
        Inadequate = 1,
        Adequate = 2,
    }

    public static class PowerManager
    {
        public static PowerSupplyStatus PowerSupplyStatus { get; private set; } = PowerSupplyStatus.Adequate;

        public static int RemainingChargePercent { get; private set; } = 80;

        public static event EventHandler<object> RemainingChargePercentChanged;

        public static void SetPowerSupplyStatus(PowerSupplyStatus status)
        {
            PowerSupplyStatus = status;
        }

        public static void SetRemainingChargePercent(int percent)
        {
            if (percent == RemainingChargePercent)
                return;
            RemainingChargePercent = percent;
            RemainingChargePercentChanged?.Invoke(null, null);
        }
    }
}
