// Stand-in for the Windows host's system settings (SMBIOS product, SKU, energy saver, power source) of a Surface.
using Windows.System.Power;
using static SurfaceMLService.Utilities.Win32API;

namespace SurfaceMLService.Utilities
{
    public static class SystemSettings
    {
        public static string GetProductName() => "Surface Laptop 7th Edition";

        public static string GetProductLine() => "Surface";

        public static bool IsEnergySaverActive() => false;

        public static bool IsDeviceCommercial() => false;

        public static bool IsDeviceEducational() => false;

        public static SYSTEM_POWER_CONDITION GetCurrentAcDcStatus()
        {
            return PowerManager.PowerSupplyStatus == PowerSupplyStatus.NotPresent ? SYSTEM_POWER_CONDITION.PoDc : SYSTEM_POWER_CONDITION.PoAc;
        }
    }
}
