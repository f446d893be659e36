// Stand-in for the Windows host's system settings (SMBIOS product, SKU, energy saver, power source) of a Surface.
using Windows.System.Power;
using static SurfaceMLService.Utilities.Win32API;

namespace SurfaceMLService.Utilities
{
    public static class SystemSettings
    {
        public static string ProductName { get; set; } = "Surface Laptop 7th Edition";
        public static string ProductLine { get; set; } = "Surface";
        public static bool EnergySaverActive { get; set; } = false;
        public static bool Commercial { get; set; } = false;
        public static bool Educational { get; set; } = false;

        public static string GetProductName() => ProductName;

        public static string GetProductLine() => ProductLine;

        public static bool IsEnergySaverActive() => EnergySaverActive;

        public static bool IsDeviceCommercial() => Commercial;

        public static bool IsDeviceEducational() => Educational;

        public static SYSTEM_POWER_CONDITION GetCurrentAcDcStatus()
        {
            return PowerManager.PowerSupplyStatus == PowerSupplyStatus.NotPresent ? SYSTEM_POWER_CONDITION.PoDc : SYSTEM_POWER_CONDITION.PoAc;
        }
    }
}
