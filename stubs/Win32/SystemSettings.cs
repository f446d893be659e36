// Stand-in for the Windows host's system settings (SMBIOS product, SKU, energy saver, power source) of a Surface.
using Windows.System.Power;
using static SurfaceMLService.Utilities.Win32API;

namespace SurfaceMLService.Utilities
{
    public static class SystemSettings
    {
        public static string GetProductName()
        {
            return "Surface Laptop 7th Edition";
        }

        public static string GetProductLine()
        {
            return "Surface";
        }

        public static bool IsEnergySaverActive()
        {
            return false;
        }

        public static bool IsDeviceCommercial()
        {
            return false;
        }

        public static bool IsDeviceEducational()
        {
            return false;
        }

        public static SYSTEM_POWER_CONDITION GetCurrentAcDcStatus()
        {
            return PowerManager.PowerSupplyStatus == PowerSupplyStatus.NotPresent ? SYSTEM_POWER_CONDITION.PoDc : SYSTEM_POWER_CONDITION.PoAc;
        }
    }
}
