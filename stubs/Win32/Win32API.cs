// Stand-in for the Win32 calls of the Windows host (powrprof, audio, hibernate) and for its power notifications
// (power-setting notifications and power broadcasts). Power settings are kept in memory; a test's own call
// (SendPowerSettingChange, SendPowerBroadcast) raises a notification.
using System;
using System.Collections.Concurrent;

namespace SurfaceMLService.Utilities
{
    public static class Win32API
    {
        public enum SYSTEM_POWER_CONDITION
        {
            PoAc = 0,
            PoDc = 1,
        }

        public enum MonitorPowerStatus
        {
            Off = 0,
            On = 1,
        }

        public enum USER_ACTIVITY_PRESENCE
        {
            PowerUserPresent = 0,
            PowerUserNotPresent = 1,
        }

        // power-setting notifications (POWERBROADCAST_SETTING.PowerSetting)
        public static readonly Guid GUID_MONITOR_POWER_ON = new Guid("02731015-4510-4526-99E6-E5A17EBD1AEA");
        public static readonly Guid GUID_ACDC_POWER_SOURCE = new Guid("5D3E9A59-E9D5-4B00-A6BD-FF34FF516548");
        public static readonly Guid GUID_GLOBAL_USER_PRESENCE = new Guid("786E8A1D-B427-4344-9207-09E70BDCBEA9");

        // power broadcasts (WM_POWERBROADCAST wParam)
        public const int PBT_APMSUSPEND = 0x0004;
        public const int PBT_APMRESUMESUSPEND = 0x0007;
        public const int PBT_APMRESUMEAUTOMATIC = 0x0012;

        public const uint ERROR_SUCCESS = 0;
        public const uint ERROR_FILE_NOT_FOUND = 2;

        private static readonly ConcurrentDictionary<(Guid, Guid, Guid), uint> dcValues = new ConcurrentDictionary<(Guid, Guid, Guid), uint>();
        private static readonly ConcurrentDictionary<Guid, Action<int>> powerSettingHandlers = new ConcurrentDictionary<Guid, Action<int>>();
        private static event Action<int> powerBroadcast;

        private static Guid ActiveScheme { get; set; } = new Guid("381b4222-f694-41f0-9685-ff5bb260df2e");

        static Win32API()
        {
            // balanced scheme: hibernate after 3 hours on battery, standby budget 5 %
            dcValues[(ActiveScheme, new Guid("238C9FA8-0AAD-41ED-83F4-97BE242C8F20"), new Guid("9D7815A6-7EE4-497E-8888-515A05F02364"))] = 10800;
            dcValues[(ActiveScheme, new Guid("8619b916-e004-4dd8-9b66-dae86f806698"), new Guid("9fe527be-1b70-48da-930d-7bcf17b44990"))] = 5;
        }

        public static uint PowerReadDCValueIndex(IntPtr RootPowerKey, ref Guid SchemeGuid, ref Guid SubGroupOfPowerSettingsGuid, ref Guid PowerSettingGuid, out uint AcValueIndex)
        {
            if (dcValues.TryGetValue((SchemeGuid, SubGroupOfPowerSettingsGuid, PowerSettingGuid), out AcValueIndex))
            {
                return ERROR_SUCCESS;
            }
            return ERROR_FILE_NOT_FOUND;
        }

        public static uint PowerWriteDCValueIndex(IntPtr RootPowerKey, ref Guid SchemeGuid, ref Guid SubGroupOfPowerSettingsGuid, ref Guid PowerSettingGuid, uint DcValueIndex)
        {
            dcValues[(SchemeGuid, SubGroupOfPowerSettingsGuid, PowerSettingGuid)] = DcValueIndex;
            return ERROR_SUCCESS;
        }

        public static uint PowerSetActiveScheme(IntPtr UserRootPowerKey, ref Guid SchemeGuid)
        {
            // Records the scheme only. Stored values keep the scheme they were written under, so
            // reads under the first scheme still find them.
            ActiveScheme = SchemeGuid;
            return ERROR_SUCCESS;
        }

        public static bool IsAudioActive()
        {
            return false;
        }

        public static bool IsHibernateAvailable()
        {
            return true;
        }

        /// <summary>
        /// Registers for the changes of a power setting; the handler gets the setting's new data.
        /// </summary>
        public static void RegisterPowerSettingNotification(Guid powerSetting, Action<int> handler)
        {
            // Windows sends the setting's current value right after registration. This stub calls
            // the handler only when SendPowerSettingChange is called.
            powerSettingHandlers.AddOrUpdate(powerSetting, handler, (g, h) => h + handler);
        }

        public static void UnregisterPowerSettingNotification(Guid powerSetting, Action<int> handler)
        {
            powerSettingHandlers.AddOrUpdate(powerSetting, g => null, (g, h) => h - handler);
        }

        /// <summary>
        /// Registers for the suspend and resume broadcasts; the handler gets the PBT_ event type.
        /// </summary>
        public static void RegisterSuspendResumeNotification(Action<int> handler)
        {
            powerBroadcast += handler;
        }

        public static void UnregisterSuspendResumeNotification(Action<int> handler)
        {
            powerBroadcast -= handler;
        }

        /// <summary>
        /// The host changes a power setting (a test's own call).
        /// </summary>
        public static void SendPowerSettingChange(Guid powerSetting, int data)
        {
            if (powerSettingHandlers.TryGetValue(powerSetting, out Action<int> handler))
            {
                handler?.Invoke(data);
            }
        }

        /// <summary>
        /// The host broadcasts a power event (a test's own call).
        /// </summary>
        public static void SendPowerBroadcast(int eventType)
        {
            powerBroadcast?.Invoke(eventType);
        }
    }
}
