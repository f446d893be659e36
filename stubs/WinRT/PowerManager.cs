// Stand-in for the Windows host's power status (Windows.System.Power.PowerManager): a Surface on its charger.
// A test's own call (SetRemainingChargePercent) changes the charge.
using System;

namespace Windows.System.Power
{
    public enum PowerSupplyStatus
    {
        NotPresent = 0,
        Adequate = 2,
    }

    public static class PowerManager
    {
        public static PowerSupplyStatus PowerSupplyStatus { get; } = PowerSupplyStatus.Adequate;

        public static int RemainingChargePercent { get; private set; } = 80;

        public static event EventHandler<object> RemainingChargePercentChanged;

        public static void SetRemainingChargePercent(int percent)
        {
            if (percent == RemainingChargePercent)
            {
                return;
            }
            RemainingChargePercent = percent;
            RemainingChargePercentChanged?.Invoke(null, null);
        }
    }
}
