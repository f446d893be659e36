// Stand-in for the Surface SAM firmware reached over the Surface Serial Hub (SSH).
// It answers from the device state below: a product that supports Predictive Hibernate, PCC supported, enabled
// and not paused, a battery protection status and the firmware's cache of PSU transitions. It keeps the last
// prediction update it received. A test's own call changes the state.
using SurfaceCommonHeaders;
using System;
using System.Collections.Generic;
using System.Linq;
using static SurfaceCommonHeaders.StandardTypes;

namespace SurfaceMLService.Devices
{
    public static class SshInterface
    {
        public enum TargetId
        {
            Sam,
        }

        public struct TcBatteryData_PccExtInfo
        {
            public uint pauseTimeoutTimeUtcSec;
            public byte featureSupported;
            public byte featureEnabled;
        }

        public static ProductIdType ProductId { get; set; } = ProductIdType.ProductIdType912Qul;
        public static TcBatteryData_PccExtInfo PccExtInfo { get; set; } = new TcBatteryData_PccExtInfo { featureSupported = 1, featureEnabled = 1 };
        public static bool AcceptPccPredictionUpdate { get; set; } = true;
        public static ushort ProtectionStatus { get; set; } = 0x0001;
        public static List<Battery.PsuTransitionEvent> PsuTransitions { get; } = new List<Battery.PsuTransitionEvent>();
        public static byte[] LastPccPredictionUpdate { get; private set; }

        public static bool TcSamCmd_GetProductInfo(TargetId target, ref ProductInfo productInfo)
        {
            productInfo.ProductId = ProductId;
            return true;
        }

        public static bool TcBatteryCmd_GetPccExtInfo(TargetId target, ref TcBatteryData_PccExtInfo pccExtInfo)
        {
            pccExtInfo = PccExtInfo;
            return true;
        }

        public static bool TcBatteryCmd_PccPredictionUpdate(TargetId target, byte[] predictions, int offsetCount)
        {
            if (!AcceptPccPredictionUpdate)
            {
                return false;
            }
            LastPccPredictionUpdate = predictions.ToArray();
            return true;
        }

        public static bool TcBatteryCmd_GetProtectionStatus(TargetId target, ref ushort protectionStatus)
        {
            protectionStatus = ProtectionStatus;
            return true;
        }

        /// <summary>
        /// The firmware's cache of the last 32 PSU transitions; unused entries are zero.
        /// </summary>
        public static bool TcBatteryCmd_GetPsuTransitionEvents(TargetId target, ref Battery.PsuTransitionEventsRsp psuTransitionEvents)
        {
            Battery.PsuTransitionEvent[] cache = new Battery.PsuTransitionEvent[psuTransitionEvents.PsuEventCache.Length()];
            PsuTransitions.Take(cache.Length).ToArray().CopyTo(cache, 0);
            psuTransitionEvents.PsuEventCache.PsuEventCache = cache;
            return true;
        }
    }
}
