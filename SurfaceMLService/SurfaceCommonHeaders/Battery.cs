namespace SurfaceCommonHeaders
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Container for the battery command set: the CommandId values plus the request and reply
    /// layouts that go with them. Every struct marked Sequential with Pack = 1 is a byte image of
    /// the data exchanged with the device. Field order and field widths therefore fix every offset,
    /// and no padding is inserted between fields.
    /// </summary>
    public class Battery
    {
    /// Identifiers for the commands supported by Battery bundle
    public enum CommandId : int
    {
    /// <summary>
    /// These values are the command identifiers sent to the device, so a member must never be
    /// renumbered. The numbering has holes: nothing is defined for 0x13, 0x14, 0x1C, 0x1D, 0x27,
    /// 0x28, 0x4F, 0x6C to 0x7F, 0x9F, 0xA0 or 0xA8 to 0xFE. A request payload is the CommandPacket
    /// member named after the command, and the reply is the ResponsePacket member of the same name.
    /// </summary>
    CommandIdGetRevid = 0x00,
    CommandIdCmdSta = 0x01,
    CommandIdCmdBix = 0x02,
    CommandIdCmdBst = 0x03,
    /// <summary>
    /// The request carries a Capacity in CommandPacket.CmdBtp. ResponsePacket has no CmdBtp member.
    /// </summary>
    CommandIdCmdBtp = 0x04,
    /// <summary>
    /// The request and reply use different types: a Rate goes out in CommandPacket.CmdBtm and
    /// StandardTypes.Seconds comes back in ResponsePacket.CmdBtm.
    /// </summary>
    CommandIdCmdBtm = 0x05,
    /// <summary>
    /// The request carries a ChargeTime percentage, and the reply comes back as
    /// StandardTypes.Seconds.
    /// </summary>
    CommandIdCmdBct = 0x06,
    CommandIdChargerGetRevid = 0x07,
    CommandIdGetFwversion = 0x08,
    CommandIdGetUserChargeMode = 0x09,
    /// <summary>
    /// The request is a SetUserChargeModeCmd of 5 bytes. The reply is a one-byte
    /// SetUserChargeModeRsp code.
    /// </summary>
    CommandIdSetUserChargeMode = 0x0A,
    CommandIdGetMaxPower = 0x0B,
        /// <summary>
        /// Complete battery calculated capacity.  How full is the battery?
        /// </summary>
    CommandIdGetPsoc = 0x0C,
    CommandIdGetPsuStatus = 0x0D,
    CommandIdDeprecatedCmdChgi = 0x0E,
    CommandIdGetPsuAdapterRating = 0x0F,
    CommandIdGetPsuSlowChargingThreshold = 0x10,
    CommandIdGetPsuGeneralInfo = 0x11,
    CommandIdGetPsuTransitionEvents = 0x12,
    CommandIdNotifyStaticInfoChange = 0x15,
    CommandIdNotifyDynamicDataChange = 0x16,
    CommandIdNotifyPsuPresenceChange = 0x17,
        /// <summary>
        /// Protection status of operating and safety conditions.
        /// </summary>
    CommandIdGetProtectionStatus = 0x18,
    CommandIdDisableBpm = 0x19,
    CommandIdDischargeRateEwmaLvl = 0x1A,
        /// <summary>
        /// Authenticate Battery
        /// </summary>
    CommandIdAuthenticateBattery = 0x1B,
    CommandIdGetMfgModeMinSoc = 0x1E,
    CommandIdGetMfgModeMaxSoc = 0x1F,
    CommandIdGetMinSoc = 0x20,
    CommandIdGetMaxSoc = 0x21,
    CommandIdGetExtendedInfoGeneralStandard = 0x22,
    CommandIdGetExtendedInfoGeneralCustom = 0x23,
    CommandIdGetExtendedInfoBatteryProtectionMode = 0x24,
    CommandIdGetExtendedInfoCutTheTop = 0x25,
    CommandIdGetExtendedInfoPredictiveChargeControl = 0x26,
    CommandIdGetCell1VoltageMv = 0x29,
    CommandIdGetCell2VoltageMv = 0x2A,
    CommandIdGetCell3VoltageMv = 0x2B,
    CommandIdGetCell4VoltageMv = 0x2C,
    CommandIdGetCycleCount = 0x2D,
    /// <summary>
    /// 16-bit reply (CapacityMwh), so the value tops out at 65535 mWh. GetDesignCapU32Mwh at 0x49
    /// returns the 32-bit counterpart.
    /// </summary>
    CommandIdGetDesignCapMwh = 0x2E,
    /// <summary>
    /// 16-bit reply, limited to 65535 mWh. The 32-bit counterpart is GetFullChargeCapU32Mwh at
    /// 0x4A.
    /// </summary>
    CommandIdGetFullChargeCapMwh = 0x2F,
    CommandIdGetPackVoltageMv = 0x30,
    /// <summary>
    /// 16-bit reply, limited to 65535 mWh. The 32-bit counterpart is GetRemainingCapU32Mwh at 0x4B.
    /// </summary>
    CommandIdGetRemainCapMwh = 0x31,
        /// <summary>
        /// Voltage in mV 
        ///     that battery supports.  
        /// </summary>
    CommandIdGetRequestMv = 0x32,
        /// <summary>
        ///     Capacity in mW or mA that can be charged.  
        /// </summary>
    CommandIdGetRequestMa = 0x33,
    CommandIdGetRsocPct = 0x34,
        /// <summary>
        /// Operating Status
        /// </summary>
    CommandIdGetOperatingStatusReg = 0x35,
        /// <summary>
        /// Charging Status
        /// </summary>
    CommandIdGetChargingStatus = 0x36,
        /// <summary>
        /// Gauging Status
        /// </summary>
    CommandIdGetGaugingStatus = 0x37,
        /// <summary>
        /// Manufacturing Status
        /// </summary>
    CommandIdGetManufacturingStatus = 0x38,
        /// <summary>
        /// Safety Status
        /// </summary>
    CommandIdGetSafetyStatus = 0x39,


        /// <summary>
        /// Current flowing into the battery (v3)
        /// </summary>
    CommandIdChargerGetChargeCurrentMa = 0x3A,
        /// <summary>
        /// Voltage being presented by the Battery Charging subsystem to the battery (v3)
        /// </summary>
    CommandIdChargerGetChargeVoltageMv = 0x3B,
            /// <summary>
            /// Power being supplied by the power source in mW
            /// </summary>
    CommandIdPsuGetCapacityMw = 0x3C,
    CommandIdGetPackCurrentMa = 0x3D,
    CommandIdGetPackAvgCurrentMa = 0x3E,
        /// <summary>
        /// Present battery temperature
        /// </summary>
    CommandIdGetTempDc = 0x3F,
    CommandIdGetDrain = 0x40,
    CommandIdDeprecatedChargerGetThrottle = 0x41,
        /// <summary>
        /// Battery charge level information.
        /// </summary>
    CommandIdGetChargeLevels = 0x42,
        /// <summary>
        /// Read charger register.
        /// </summary>
    CommandIdReadChargerReg = 0x43,
        /// <summary>
        /// Read battery register.
        /// </summary>
    CommandIdReadBatteryReg = 0x44,
        /// <summary>
        /// Battery ADC Voltage.
        /// </summary>
    CommandIdAdcVoltageMv = 0x45,
        /// <summary>
        /// Get battery shutdown
        /// </summary>
    CommandIdShutdown = 0x46,
        /// <summary>
        /// Manufacturer Data, identity of likely firmware.
        /// </summary>
    CommandIdGetManufacturerData = 0x47,
        /// <summary>
        /// Get DA_STATUS2 data as described in BQ20Z65
        /// </summary>
    CommandIdGetDastatus2 = 0x48,
        /// <summary>
        /// Returns design capacity in u32 mWh.
        /// </summary>
    CommandIdGetDesignCapU32Mwh = 0x49,
        /// <summary>
        /// Returns full charge capacity in u32 mWh.
        /// </summary>
    CommandIdGetFullChargeCapU32Mwh = 0x4A,
        /// <summary>
        /// Returns remaining capacity in u32 mWh.
        /// </summary>
    CommandIdGetRemainingCapU32Mwh = 0x4B,
    CommandIdDeprecatedAdcCalibrate = 0x4C,
        /// <summary>
        /// Read DA_STATUS1 data from fuel gauge as described in datasheet
        /// </summary>
    CommandIdGetDastatus1 = 0x4D,
    CommandIdDeprecatedCmdLog = 0x4E,


        /// <summary>
        /// Slow Discharge Battery capabilities
        /// </summary>
    CommandIdSdbGetCapabilities = 0x50,
        /// <summary>
        /// Slow Discharge Battery algorithm prediction update.
        /// </summary>
    CommandIdGetSdbPredictionUpdate = 0x51,
        /// <summary>
        /// Get seconds since Battery Protection Mode was enabled.
        /// </summary>
    CommandIdGetBpmAccumulatingTime = 0x52,
        /// <summary>
        /// Set turbopower.
        /// </summary>
    CommandIdCmdTpUpdate = 0x53,
    CommandIdChargerSetUvthMv = 0x54,
        /// <summary>
        /// Print CTT Info
        /// </summary>
    CommandIdPrintCttInfo = 0x55,
        /// <summary>
        /// Print BPM Info
        /// </summary>
    CommandIdPrintBpmInfo = 0x56,
        /// <summary>
        /// Get an estimated CTT HVT using time and field accumulated
        /// </summary>
    CommandIdCttGetHvt = 0x57,
        /// <summary>
        /// Print Battery information
        /// </summary>
    CommandIdPrintBatteryInfo = 0x58,
        /// <summary>
        /// Read a register (charger or battery) of an unspecified width.
        /// </summary>
    CommandIdReadRegs = 0x59,
        /// <summary>
        /// Print Charger information
        /// </summary>
    CommandIdPrintChargerInfo = 0x5A,
        /// <summary>
        /// Print Power Policy Information
        /// </summary>
    CommandIdPrintPowerPolicyInfo = 0x5B,


        /// <summary>
        /// Slow Discharge Battery Prediction
        /// </summary>
    CommandIdSdbGetPrediction = 0x5C,
        /// <summary>
        /// Get an estimated CTT HVT using gauge telemetry
        /// </summary>
    CommandIdCttGetGaugeHvt = 0x5D,
        /// <summary>
        /// Get the CTT HVT consistency. CTT HVT becomes consistent 24 hrs after the first gauge estimated F2D
        /// </summary>
    CommandIdCttGetHvtConsistency = 0x5E,
        /// <summary>
        /// Get seconds since Battery Protection Mode Countered was enabled.
        /// </summary>
    CommandIdGetBpmCpAccumulatingTime = 0x5F,
        /// <summary>
        /// Get battery charging algorithm settings
        /// </summary>
    CommandIdGetBpmSettings = 0x60,
        /// <summary>
        /// Get an estimated CTT HVT using over-time estimates
        /// </summary>
    CommandIdDeprecatedCttGetGaugeEstimatedHvt = 0x61,
        /// <summary>
        /// MAC Block Read.
        /// </summary>
    CommandIdMacBlockRead = 0x62,
        /// <summary>
        /// DataFlash read.
        /// </summary>
    CommandIdDataFlashRead = 0x63,
        /// <summary>
        /// PCC Prediction update.
        /// </summary>
    CommandIdPccPredictionUpdate = 0x64,
        /// <summary>
        /// PCC feature enable.
        /// </summary>
    CommandIdPccFeatureEnable = 0x65,
        /// <summary>
        /// Fetches the energy consumption of the system from the energy gauge
        /// </summary>
     CommandIdGetEnergyConsumption = 0x66,
        /// <summary>
        /// PCC feature support enable.
        /// </summary>
    CommandIdPccFeatureSupportEnable = 0x67,
        /// <summary>
        /// Command to fetch Dynamic Discharge Rate values.
        /// </summary>
    CommandIdGetDynamicDischargeRateInfo = 0x68,
        /// <summary>
        /// Max charge reached
        /// </summary>
    CommandIdMaxChargeReached = 0x69,
    CommandIdCheckBatteryValidity = 0x6A,

    
            /// <summary>
            /// Set the battery's power mode.
            /// </summary>
    CommandIdSetPowerMode = 0x6B,

        /// <summary>
        /// Set minimum state of charge for mfg mode
        /// </summary>
    CommandIdSetMfgModeMinSoc = 0x80,
        /// <summary>
        /// Set maximum state of charge for mfg mode
        /// </summary>
    CommandIdSetMfgModeMaxSoc = 0x81,
        /// <summary>
        /// Set minimum state of charge
        /// </summary>
    CommandIdSetMinSoc = 0x82,
        /// <summary>
        /// Set maximum state of charge
        /// </summary>
    CommandIdSetMaxSoc = 0x83,
    CommandIdDeprecatedSetDrain = 0x84,
    CommandIdDeprecatedChargerSetThrottle = 0x85,
        /// <summary>
        /// Write charger register
        /// </summary>
    CommandIdChargerWriteReg = 0x86,
        /// <summary>
        /// Write register
        /// </summary>
    CommandIdWriteReg = 0x87,
        /// <summary>
        /// Dump internal stats to ETW
        /// </summary>
    CommandIdDumpStats = 0x88,
    CommandIdSdbDebugSetFu = 0x89,
    CommandIdSetMessageSec = 0x8A,
    CommandIdChargerForceBatDrvOff = 0x8B,
        /// <summary>
        /// Change battery accumulating time
        /// </summary>
    CommandIdSetBpmAccumulatingTime = 0x8C,
    CommandIdClearBpmContext = 0x8D,
        /// <summary>
        /// Cut the Top Set Manufacturing date
        /// </summary>
    CommandIdDeprecatedCttSetBatBirthdate = 0x8E,
    CommandIdDeprecatedCttGetBatBirthdate = 0x8F,
        /// <summary>
        /// Cut the Top Clear
        /// </summary>
    CommandIdCttClear = 0x90,
    CommandIdDeprecatedCttSetDeployDelay = 0x91,
    CommandIdDeprecatedCttGetDeployDelay = 0x92,
    CommandIdDeprecatedCttSetTestVector = 0x93,
        /// <summary>
        /// Battery Protection Mode Configure.
        /// </summary>
    CommandIdBpmSetWindow = 0x94,
        /// <summary>
        /// Cut the Top Update
        /// </summary>
    CommandIdCttSet = 0x95,
        /// <summary>
        /// Battery Protection Mode Today.
        /// </summary>
    CommandIdBpmSetDay = 0x96,
        /// <summary>
        /// Cut the Top Revert
        /// </summary>
    CommandIdCttRevert = 0x97,
        /// <summary>
        /// Battery Levelling Mode
        /// </summary>
    CommandIdBlmDisableEnable = 0x98,
        /// <summary>
        /// Charger set current.
        /// </summary>
    CommandIdChargerSetCurrent = 0x99,
        /// <summary>
        /// Charger set voltage.
        /// </summary>
    CommandIdChargerSetVoltage = 0x9A,
        /// <summary>
        /// Charger debug enable/disable
        /// </summary>
    CommandIdChargerDebugEnableDisable = 0x9B,
        /// <summary>
        /// BPM CP Count Set API to set the CP charging count from work order HD or RDP
        /// </summary>
    CommandIdBpmSetCpCount = 0x9C,
        /// <summary>
        /// Clear CP Count during BPM Reset from HD.
        /// </summary>
    CommandIdClearCpCountBpmReset = 0x9D,
        /// <summary>
        /// Get Dynamic Output PWR values
        /// </summary>
    CommandIdChargerGetDynamicOutputPwrInfo = 0x9E,

        /// <summary>
        /// Starts battery stress test.
        /// </summary>
    CommandIdStartBatteryStressTest = 0xA1,
        /// <summary>
        /// Stops battery stress test.
        /// </summary>
    CommandIdStopBatteryStressTest = 0xA2,
        /// <summary>
        /// Get battery stress test information.
        /// </summary>
    CommandIdGetBatteryStressTestInfo = 0xA3,
        /// <summary>
        /// Force battery discharge off.
        /// </summary>
    CommandIdForceBatDischargeOff = 0xA4,
        /// <summary>
        /// Battery blade algo terminal current, host/blade delta RSOC and battery discharge RSOC threshold.
        /// </summary>
    CommandIdWirelessBladeAlgoValues = 0xA5,
        /// <summary>
        /// Set cycle count.
        /// </summary>
    CommandIdSetCycleCount = 0xA6,
            /// <summary>  
            /// Virtual Fuel Gauge extended info
            /// </summary>
    CommandIdGetExtendedInfoVirtualFuelGauge = 0xA7,
        /// <summary>
        /// Value to switch case to those commands defined only for a specific SoC
        /// </summary>
    CommandIdExtensionsCommands = 0xFF,
    }

    #pragma warning disable 1591,1634,1572,1573

    /// <summary>
    /// The public members here have no XML docs, which is why documentation warning 1591 is
    /// switched off around this class. Each size must equal the field count of the inline array
    /// struct it describes. Changing one without the other breaks the match between the two.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Maximum Size in Bytes of Model Number string
        /// </summary>
    public const byte BatteryModuleNumberSizeBytes = 21;
        /// <summary>
        /// Maximum Size in Bytes of Serial Number string
        /// </summary>
    public const byte BatterySerialNumberSizeBytes = 11;
        /// <summary>
        /// Maximum Size in Bytes of Serialized Serial Number string
        /// </summary>
    public const byte BatterySerializationSerialNumberSizeBytes = 19;
        /// <summary>
        /// Maximum Size in Bytes of Battery Type string
        /// </summary>
    public const byte BatteryTypeSizeBytes = 5;
        /// <summary>
        /// Maximum Size in Bytes of Battery Manufacturer string
        /// </summary>
    public const byte BatteryManufacturerSizeBytes = 21;
    public const byte BatteryFwVersionSizeBytes = 11;
    /// <summary>
    /// Seven is the entry count of BpmDailyHvtArray and BpmDailyCntArray, not a byte count. Those
    /// arrays occupy 28 bytes (7 uint) and 14 bytes (7 ushort).
    /// </summary>
    public const byte BatteryProtectionModeWindowSizeBytes = 7;
    public const byte BatteryChemistryIdSizeBytes = 2;
    /// <summary>
    /// Equals the 48 inline bytes of DataBlock._DataBlockArray.
    /// </summary>
    public const byte BatteryMaxDataBlockSizeBytes = 48;
    /// <summary>
    /// Equals the 32 inline bytes of ManufacturerInfo.MfgInfoArray.
    /// </summary>
    public const byte BatteryManufacturingInfoSizeBytes = 32;
    /// <summary>
    /// Equals the 32 inline bytes of DaStatus1._DaStatus1Array.
    /// </summary>
    public const byte BatteryFuelGaugeDaStatus1Bytes = 32;
    /// <summary>
    /// Equals the 24 inline bytes of DaStatus2._DaStatus2Array.
    /// </summary>
    public const byte BatteryFuelGaugeDaStatus2Bytes = 24;
    /// <summary>
    /// Equals the length of the Reserved block in ExtendedBpmInfo, ExtendedGeneralStdInfo and
    /// ExtendedPccInfo.
    /// </summary>
    public const byte BatteryTelemetryLogPayloadSizeBytes = 64;
    /// <summary>
    /// Equals the 24 slots of PccPrediction.HourlyPredictionsArray and
    /// ExtendedPccInfo.CurrentHourlyPredictionsArray.
    /// </summary>
    public const byte BatteryMaxPccPredictionCount = 24;
    public const byte BatterySystemEnergyConsumptionVersion = 1;
    /// <summary>
    /// Lower bound, in percent, for UserChargeModeSettings.UserSetLimitPct.
    /// </summary>
    public const byte BatteryUserChargeModeUserSetLimitMinPct = 50;
    public const byte BatteryUserChargeModeUserSetLimitMaxPct = 80;
    /// <summary>
    /// The default equals the maximum of 80, so the default is the highest limit in the 50 to 80
    /// range.
    /// </summary>
    public const byte BatteryUserChargeModeUserSetLimitDefaultPct = 80;
    /// <summary>
    /// Equals the 32 entries of PsuTransitionEventsRsp.PsuEventCacheArray.
    /// </summary>
    public const byte BatteryMaxPsuTransitionEventRspCount = 32;
    }

    #pragma warning restore 1591,1634,1572,1573

        /// <summary>
        /// Extended information output by battery.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct InfoExtended
        {
            /// <summary>
            /// Revision is the only one-byte field ahead of the 4-byte fields. With Pack = 1,
            /// PowerUnit sits at offset 1 and every later uint is unaligned. Worked layout: 1 + 15
            /// × 4 = 61 bytes, then ModelNumber at 61, SerialNumber at 82, BatteryType at 93 and
            /// Manufacturer at 98, ending at 119 bytes. That makes this the largest fixed-size
            /// member of ResponsePacket.
            /// </summary>
            public byte Revision;

            /// <summary>
            /// Power unit for battery rate and capacity.
            /// What it means: The unit used for reporting values. 
            /// Valid range: 0x0 (mWh/mW/mV); 0x1 (mAh/mA/mV). 
            /// Remarks: Note that this is specified per unique battery, and should not be changed after the device is manufactured. 
            /// </summary>
            public PowerUnit PowerUnit;

            /// <summary>
            /// Design capacity of the battery upon manufacturing.
            /// -What it means: The design capacity of the battery at the time of manufacturing.    
            /// -Valid range: depends on the attached battery.  
            /// </summary>
            public Capacity DesignCapacity;

            /// <summary>
            /// Last full charge capacity - i.e. the amount of charge that is expected with the battery fully charged (and healthy).
            /// - What it means: This value is determined by the fuel gauge and reset after each full charge.   
            /// - Valid range: 0 to BatteryInfo.DesignCapacity   
            /// </summary>
            public Capacity LastFullChargeCapacity;

            /// <summary>
            /// Battery type - primary or secondary.
            /// - What it means: Identifies if the battery is primary or secondary. 
            /// > Technology::TechnologyPrimary -> Primary;
            /// Technology::TechnologySecondary -> Secondary
            /// - Valid range: 
            /// > 0x0 (Primary)  
            /// 0x1: (Secondary)  
            /// </summary>
            public Technology BatteryTechnology;

            /// <summary>
            /// Battery's design voltage.
            /// </summary>
            /// 0x0-0xFFFFFFFF: Design voltage specified by battery manufacturer
            public uint DesignVoltageMv;

            /// <summary>
            /// Design warning capacity - i.e. the capacity remaining on battery when kOEM_Status_BatteryWarning is triggered.
            /// - What it means: For low battery warning notifications to host, a number to compare byt present capacity.
            /// - Valid range: BatteryInfo.DesignCapacity /4
            /// </summary>
            public Capacity DesignCapacityOfWarningMwh;

            /// <summary>
            /// Design low capacity - i.e. the capacity remaining in battery when BatterySTA::kOEM_Status_BatteryLow is triggered.
            /// - What it means: For low battery notification to host, a number to compare byt present capacity.
            /// - Valid range: BatteryInfo.DesignCapacity /20;
            /// </summary>
            public Capacity DesignCapacityOfLowMwh;

            /// <summary>
            /// Cycle count on the battery.    
            /// - What it means: A cycle is a full charge + full discharge of the battery.
            /// - Valid range: 
            /// Min: 0x0
            /// Max: 0xFFFFFFFF (no upper bound on cycle count)
            /// </summary>
            public uint CycleCount;

            /// <summary>
            /// Battery capacity accuracy in percentage.  
            /// - What it means: the percent accuracy of the capacity on this specific battery.
            /// - Valid range: 0x0 - 0xFFFFFFFF 
            /// </summary>
            public uint MeasurementAccuracyPct;

            /// <summary>
            /// Maximum sample time in ms.    
            /// - What it means: the maximum time used for averaging of samples in milliseconds.
            /// - Valid range: 0x0 - 0xFFFFFFFF
            /// </summary>
            public uint MaxSamplingTimeMs;

            /// <summary>
            /// Minimum sample time in ms.      
            /// - What it means: the minimum time used for averaging of samples in milliseconds.
            /// - Valid range: 0x0 - 0xFFFFFFFF
            /// </summary>
            public uint MinSamplingTimeMs;

            /// <summary>
            /// Maximum averaging interval in ms.     
            /// - What it means: the maximum time used for averaging of samples in milliseconds.
            /// - Valid range: 0x0 - 0xFFFFFFFF
            /// </summary>
            public uint MaxAveragingIntervalMs;

            /// <summary>
            /// Minimum averaging interval in ms.     
            /// - What it means: the minimum time used for averaging of samples in milliseconds.
            /// - Valid range: 0x0 - 0xFFFFFFFF
            /// </summary>
            public uint MinAveragingIntervalMs;

            /// <summary>
            /// Battery capacity granularity 1.
            /// </summary>
            /// Battery Capacity Granularity between Low and Warning.
            /// 
            /// - What it means: the granularity of the capacity on this battery, 
            ///   * between low and warning.  
            /// 
            /// - Valid range: 0x0-0xFFFFFFFF
            public Capacity BatteryCapacityGranularity1;

            /// <summary>
            /// Battery capacity granularity 2.
            /// </summary>
            /// Battery Capacity Granularity between Full and Low.
            /// - What it means: the granularity of the capacity on this battery, 
            ///   * between full and low.  
            /// 
            /// - Valid range: 0x0-0xFFFFFFFF
            public Capacity BatteryCapacityGranularity2;

            /// <summary>
            /// Battery model number.    
            /// - What it means: the model number of this battery.
            /// - Valid range: up to 21 ASCII characters.
            /// </summary> 
            public ModelNumberArray ModelNumber;

            /// <summary>
            /// Battery serial number.    
            /// - What it means: the serial number of this battery.
            /// - Valid range: up to 11 ASCII characters.
            /// </summary>  
            public SerialNumberArray SerialNumber;

            /// <summary>
            /// Battery type.   
            /// - What it means: the type of battery.  
            /// - Valid range: up to 5 ASCII characters (reserved for future use).
            /// </summary>   
            public BatteryTypeArray BatteryType;

            /// <summary>
            /// Battery manufacturer.    
            /// - What it means: the manufacturer of this battery.
            /// - Valid range: up to 21 ASCII characters.
            /// </summary>  
            public ManufacturerArray Manufacturer;

            /// <summary>
            /// The 21 separate byte fields keep the text inside the struct. A byte[] field would be
            /// a reference stored elsewhere and would not occupy these 21 bytes of the packed
            /// layout. The field count must stay equal to Length() and to
            /// Constants.BatteryModuleNumberSizeBytes.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct ModelNumberArray
            {
                public byte Val0, Val1, Val2, Val3, Val4, Val5, Val6, Val7;
                public byte Val8, Val9, Val10, Val11, Val12, Val13, Val14, Val15;
                public byte Val16, Val17, Val18, Val19, Val20;

                /// <summary>
                /// Returns an element count, not a byte size. Here the two happen to agree because
                /// the elements are bytes.
                /// </summary>
                public uint Length()
                {
                    return 21u;
                }

                /// <summary>
                /// Converts between the inline fields and an array. This is a value type, so the
                /// setter changes only the instance it is called on. To update a stored record,
                /// assign through the field path of that record and not through a copy.
                /// </summary>
                public byte[] ModelNumber
                {
                    get { return StandardTypes.GetArrayFromStruct<ModelNumberArray, byte>(this); }
                    set { StandardTypes.AssignArrayToStruct<ModelNumberArray, byte>(ref this, value); }
                }
            }

            /// <summary>
            /// 11 inline bytes, matching Constants.BatterySerialNumberSizeBytes and Length().
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct SerialNumberArray
            {
                public byte Val0, Val1, Val2, Val3, Val4, Val5, Val6, Val7;
                public byte Val8, Val9, Val10;

                public uint Length()
                {
                    return 11u;
                }

                public byte[] SerialNumber
                {
                    get { return StandardTypes.GetArrayFromStruct<SerialNumberArray, byte>(this); }
                    set { StandardTypes.AssignArrayToStruct<SerialNumberArray, byte>(ref this, value); }
                }
            }

            /// <summary>
            /// 5 inline bytes, matching Constants.BatteryTypeSizeBytes and Length().
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct BatteryTypeArray
            {
                public byte Val0, Val1, Val2, Val3, Val4;

                public uint Length()
                {
                    return 5u;
                }

                public byte[] BatteryType
                {
                    get { return StandardTypes.GetArrayFromStruct<BatteryTypeArray, byte>(this); }
                    set { StandardTypes.AssignArrayToStruct<BatteryTypeArray, byte>(ref this, value); }
                }
            }

            /// <summary>
            /// 21 inline bytes, matching Constants.BatteryManufacturerSizeBytes and Length().
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct ManufacturerArray
            {
                public byte Val0, Val1, Val2, Val3, Val4, Val5, Val6, Val7;
                public byte Val8, Val9, Val10, Val11, Val12, Val13, Val14, Val15;
                public byte Val16, Val17, Val18, Val19, Val20;

                public uint Length()
                {
                    return 21u;
                }

                public byte[] Manufacturer
                {
                    get { return StandardTypes.GetArrayFromStruct<ManufacturerArray, byte>(this); }
                    set { StandardTypes.AssignArrayToStruct<ManufacturerArray, byte>(ref this, value); }
                }
            }
        }

        /// <summary>
        /// Data block returned from GetFirmwareVersion
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DataBlock
        {
            /// <summary>
            /// The struct is exactly this one 48-byte block, so its size is 48 bytes.
            /// </summary>
            public _DataBlockArray _DataBlock;

            /// <summary>
            /// 48 inline bytes, matching Constants.BatteryMaxDataBlockSizeBytes and Length().
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct _DataBlockArray
            {
                public byte Val0, Val1, Val2, Val3, Val4, Val5, Val6, Val7;
                public byte Val8, Val9, Val10, Val11, Val12, Val13, Val14, Val15;
                public byte Val16, Val17, Val18, Val19, Val20, Val21, Val22, Val23;
                public byte Val24, Val25, Val26, Val27, Val28, Val29, Val30, Val31;
                public byte Val32, Val33, Val34, Val35, Val36, Val37, Val38, Val39;
                public byte Val40, Val41, Val42, Val43, Val44, Val45, Val46, Val47;

                public uint Length()
                {
                    return 48u;
                }

                public byte[] _DataBlock
                {
                    get { return StandardTypes.GetArrayFromStruct<_DataBlockArray, byte>(this); }
                    set { StandardTypes.AssignArrayToStruct<_DataBlockArray, byte>(ref this, value); }
                }
            }
        }

        /// <summary>
        /// Always holds 32 event slots, whatever number of transitions actually occurred. The slot
        /// size is that of PsuTransitionEvent, so the total depends on the width of
        /// StandardTypes.StandardBoolStatus.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PsuTransitionEventsRsp
        {
            public PsuEventCacheArray PsuEventCache;

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct PsuEventCacheArray
            {
                public PsuTransitionEvent Val0, Val1, Val2, Val3, Val4, Val5, Val6, Val7;
                public PsuTransitionEvent Val8, Val9, Val10, Val11, Val12, Val13, Val14, Val15;
                public PsuTransitionEvent Val16, Val17, Val18, Val19, Val20, Val21, Val22, Val23;
                public PsuTransitionEvent Val24, Val25, Val26, Val27, Val28, Val29, Val30, Val31;

                /// <summary>
                /// 32 is the number of PsuTransitionEvent entries, not bytes.
                /// </summary>
                public uint Length()
                {
                    return 32u;
                }

                public PsuTransitionEvent[] PsuEventCache
                {
                    get { return StandardTypes.GetArrayFromStruct<PsuEventCacheArray, PsuTransitionEvent>(this); }
                    set { StandardTypes.AssignArrayToStruct<PsuEventCacheArray, PsuTransitionEvent>(ref this, value); }
                }
            }
        }

        /// <summary>
        /// This 32-byte block is the reply type for GetManufacturerData, MacBlockRead and
        /// DataFlashRead. It stays 32 bytes whatever DataLengthBytes asked for.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ManufacturerInfo
        {
            public MfgInfoArray MfgInfo;

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct MfgInfoArray
            {
                public byte Val0, Val1, Val2, Val3, Val4, Val5, Val6, Val7;
                public byte Val8, Val9, Val10, Val11, Val12, Val13, Val14, Val15;
                public byte Val16, Val17, Val18, Val19, Val20, Val21, Val22, Val23;
                public byte Val24, Val25, Val26, Val27, Val28, Val29, Val30, Val31;

                public uint Length()
                {
                    return 32u;
                }

                public byte[] MfgInfo
                {
                    get { return StandardTypes.GetArrayFromStruct<MfgInfoArray, byte>(this); }
                    set { StandardTypes.AssignArrayToStruct<MfgInfoArray, byte>(ref this, value); }
                }
            }
        }

        /// <summary>
        /// 32-byte reply to GetDastatus1, matching Constants.BatteryFuelGaugeDaStatus1Bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DaStatus1
        {
            public _DaStatus1Array _DaStatus1;

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct _DaStatus1Array
            {
                public byte Val0, Val1, Val2, Val3, Val4, Val5, Val6, Val7;
                public byte Val8, Val9, Val10, Val11, Val12, Val13, Val14, Val15;
                public byte Val16, Val17, Val18, Val19, Val20, Val21, Val22, Val23;
                public byte Val24, Val25, Val26, Val27, Val28, Val29, Val30, Val31;

                public uint Length()
                {
                    return 32u;
                }

                public byte[] _DaStatus1
                {
                    get { return StandardTypes.GetArrayFromStruct<_DaStatus1Array, byte>(this); }
                    set { StandardTypes.AssignArrayToStruct<_DaStatus1Array, byte>(ref this, value); }
                }
            }
        }

        /// <summary>
        /// 24-byte reply to GetDastatus2, matching Constants.BatteryFuelGaugeDaStatus2Bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DaStatus2
        {
            public _DaStatus2Array _DaStatus2;

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct _DaStatus2Array
            {
                public byte Val0, Val1, Val2, Val3, Val4, Val5, Val6, Val7;
                public byte Val8, Val9, Val10, Val11, Val12, Val13, Val14, Val15;
                public byte Val16, Val17, Val18, Val19, Val20, Val21, Val22, Val23;

                public uint Length()
                {
                    return 24u;
                }

                public byte[] _DaStatus2
                {
                    get { return StandardTypes.GetArrayFromStruct<_DaStatus2Array, byte>(this); }
                    set { StandardTypes.AssignArrayToStruct<_DaStatus2Array, byte>(ref this, value); }
                }
            }
        }

        /// <summary>
        /// Payload of CommandPacket.BpmSetWindow, 48 bytes in total. The offsets are BpmDailyHvt 0,
        /// BpmTodayElapsedTimeSec 28, BpmDailyCnt 32 and BpmActiveIndex 46. This is the largest
        /// fixed-size member of CommandPacket.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BpmWindowSize
        {
            public BpmDailyHvtArray BpmDailyHvt;
            public uint BpmTodayElapsedTimeSec;
            public BpmDailyCntArray BpmDailyCnt;
            public ushort BpmActiveIndex;

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct BpmDailyHvtArray
            {
                public uint Val0, Val1, Val2, Val3, Val4, Val5, Val6;

                /// <summary>
                /// Seven uint entries, which occupy 28 bytes.
                /// </summary>
                public uint Length()
                {
                    return 7u;
                }

                public uint[] BpmDailyHvt
                {
                    get { return StandardTypes.GetArrayFromStruct<BpmDailyHvtArray, uint>(this); }
                    set { StandardTypes.AssignArrayToStruct<BpmDailyHvtArray, uint>(ref this, value); }
                }
            }

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct BpmDailyCntArray
            {
                public ushort Val0, Val1, Val2, Val3, Val4, Val5, Val6;

                /// <summary>
                /// Seven ushort entries, which occupy 14 bytes.
                /// </summary>
                public uint Length()
                {
                    return 7u;
                }

                public ushort[] BpmDailyCnt
                {
                    get { return StandardTypes.GetArrayFromStruct<BpmDailyCntArray, ushort>(this); }
                    set { StandardTypes.AssignArrayToStruct<BpmDailyCntArray, ushort>(ref this, value); }
                }
            }
        }

        /// <summary>
        /// Payload of CommandPacket.PccPredictionUpdate, 25 bytes in total. The one-byte
        /// PredictionCount precedes 24 fixed hourly slots. The slots are present whatever the count
        /// holds.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PccPrediction
        {
            public byte PredictionCount;
            public HourlyPredictionsArray HourlyPredictions;

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct HourlyPredictionsArray
            {
                public byte Val0, Val1, Val2, Val3, Val4, Val5, Val6, Val7;
                public byte Val8, Val9, Val10, Val11, Val12, Val13, Val14, Val15;
                public byte Val16, Val17, Val18, Val19, Val20, Val21, Val22, Val23;

                public uint Length()
                {
                    return 24u;
                }

                public byte[] HourlyPredictions
                {
                    get { return StandardTypes.GetArrayFromStruct<HourlyPredictionsArray, byte>(this); }
                    set { StandardTypes.AssignArrayToStruct<HourlyPredictionsArray, byte>(ref this, value); }
                }
            }
        }

        /// <summary>
        /// Reply to GetExtendedInfoBatteryProtectionMode. BpmDisable comes first and its width is
        /// that of StandardTypes.StandardBoolStatus, so every later offset depends on it. A new
        /// field would have to come out of Reserved to keep the total size and the offsets after
        /// it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ExtendedBpmInfo
        {
            public StandardTypes.StandardBoolStatus BpmDisable;
            /// <summary>
            /// BpmStatus is one byte.
            /// </summary>
            public BpmStatus BpmStatus;
            public uint BpmStartDateSec;
            public uint BpmTotalActiveTimeSec;
            public uint BpmTodayElapsedTimeSec;
            public uint BpmHvtTimeSec;
            /// <summary>
            /// This index is one byte here, while the matching BpmWindowSize.BpmActiveIndex is a
            /// ushort. Do not swap the types between the two structs.
            /// </summary>
            public byte BpmActiveWindowIndex;
            public byte BpmExitRsocThresholdPct;
            public uint BpmTotalEntryEventsCount;
            public uint BpmKioskModeStartTimeSec;
            public uint BpmKioskModeTotalEngagedSec;
            public uint BpmCpAccumulatedTimeSec;
            /// <summary>
            /// 64 reserved bytes, matching Constants.BatteryTelemetryLogPayloadSizeBytes.
            /// </summary>
            public ReservedArray Reserved;

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct ReservedArray
            {
                public byte Val0, Val1, Val2, Val3, Val4, Val5, Val6, Val7;
                public byte Val8, Val9, Val10, Val11, Val12, Val13, Val14, Val15;
                public byte Val16, Val17, Val18, Val19, Val20, Val21, Val22, Val23;
                public byte Val24, Val25, Val26, Val27, Val28, Val29, Val30, Val31;
                public byte Val32, Val33, Val34, Val35, Val36, Val37, Val38, Val39;
                public byte Val40, Val41, Val42, Val43, Val44, Val45, Val46, Val47;
                public byte Val48, Val49, Val50, Val51, Val52, Val53, Val54, Val55;
                public byte Val56, Val57, Val58, Val59, Val60, Val61, Val62, Val63;

                public uint Length()
                {
                    return 64u;
                }

                public byte[] Reserved
                {
                    get { return StandardTypes.GetArrayFromStruct<ReservedArray, byte>(this); }
                    set { StandardTypes.AssignArrayToStruct<ReservedArray, byte>(ref this, value); }
                }
            }
        }

        /// <summary>
        /// Reply to GetExtendedInfoGeneralCustom. ChargeMode, AuthenticationStatus,
        /// DischargeRateEwmaLvl and UserChargeMode are each one byte, and the two flags take the
        /// width of StandardTypes.StandardBoolStatus.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ExtendedGeneralCustomInfo
        {
            public ChargeMode ChargeMode;
            public StandardTypes.StandardBoolStatus BclEnable;
            public StandardTypes.StandardBoolStatus BatteryDisable;
            public AuthenticationStatus AuthenticationStatus;
            /// <summary>
            /// A raw 32-bit value. ResponsePacket.GetProtectionStatus uses
            /// StandardTypes.BatteryProtectionStatus instead.
            /// </summary>
            public uint ProtectionStatus;
            public SerializationSerialNumberArray SerializationSerialNumber;
            public ushort ActualChargingVoltageMv;
            public ushort ActualChargingCurrentMa;
            public DischargeRateEwmaLevel DischargeRateEwmaLvl;
            /// <summary>
            /// The temperatures here are signed.
            /// </summary>
            public short TemperatureMaxDc;
            public short TemperatureAvgDc;
            public UserChargeMode UserChargeMode;
            /// <summary>
            /// The reserved block is 54 bytes in this struct, not the 64 used by the other
            /// extended-info structs.
            /// </summary>
            public ReservedArray Reserved;

            /// <summary>
            /// 19 inline bytes, matching Constants.BatterySerializationSerialNumberSizeBytes and
            /// Length().
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct SerializationSerialNumberArray
            {
                public byte Val0, Val1, Val2, Val3, Val4, Val5, Val6, Val7;
                public byte Val8, Val9, Val10, Val11, Val12, Val13, Val14, Val15;
                public byte Val16, Val17, Val18;

                public uint Length()
                {
                    return 19u;
                }

                public byte[] SerializationSerialNumber
                {
                    get { return StandardTypes.GetArrayFromStruct<SerializationSerialNumberArray, byte>(this); }
                    set { StandardTypes.AssignArrayToStruct<SerializationSerialNumberArray, byte>(ref this, value); }
                }
            }

            /// <summary>
            /// 54 inline bytes. Keep the field count and Length() equal.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct ReservedArray
            {
                public byte Val0, Val1, Val2, Val3, Val4, Val5, Val6, Val7;
                public byte Val8, Val9, Val10, Val11, Val12, Val13, Val14, Val15;
                public byte Val16, Val17, Val18, Val19, Val20, Val21, Val22, Val23;
                public byte Val24, Val25, Val26, Val27, Val28, Val29, Val30, Val31;
                public byte Val32, Val33, Val34, Val35, Val36, Val37, Val38, Val39;
                public byte Val40, Val41, Val42, Val43, Val44, Val45, Val46, Val47;
                public byte Val48, Val49, Val50, Val51, Val52, Val53;

                public uint Length()
                {
                    return 54u;
                }

                public byte[] Reserved
                {
                    get { return StandardTypes.GetArrayFromStruct<ReservedArray, byte>(this); }
                    set { StandardTypes.AssignArrayToStruct<ReservedArray, byte>(ref this, value); }
                }
            }
        }

        /// <summary>
        /// Reply to GetExtendedInfoGeneralStandard. Apart from BatteryDetect, every field is 2 or 4
        /// bytes wide, followed by 64 reserved bytes. Reordering any field shifts all the offsets
        /// after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ExtendedGeneralStdInfo
        {
            public StandardTypes.StandardBoolStatus BatteryDetect;
            public ushort BatteryStatus;
            public uint OperationStatus;
            public uint ChargingStatus;
            public uint GaugingStatus;
            public uint SafetyStatus;
            public uint PfStatus;
            public ushort RsocPct;
            public ushort StateOfHealthPct;
            public ushort ChargingVoltageMv;
            public ushort ChargingCurrentMa;
            public ushort VoltageMv;
            /// <summary>
            /// CurrentMa and RawTemperatureDc are signed shorts, so their range is -32768 to 32767.
            /// </summary>
            public short CurrentMa;
            public short RawTemperatureDc;
            /// <summary>
            /// 16-bit field, so it tops out at 65535 mWh.
            /// </summary>
            public ushort FullChargeCapacityMwh;
            /// <summary>
            /// The four cell voltages are 16-bit, like the Voltage replies to GetCell1VoltageMv
            /// through GetCell4VoltageMv.
            /// </summary>
            public ushort CellVoltage1Mv;
            public ushort CellVoltage2Mv;
            public ushort CellVoltage3Mv;
            public ushort CellVoltage4Mv;
            public ushort MaxTurboPowerCw;
            public ushort SusTurboPowerCw;
            public ushort TurboRhfEffectiveMohm;
            public ushort TurboVloadMv;
            public ReservedArray Reserved;

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct ReservedArray
            {
                public byte Val0, Val1, Val2, Val3, Val4, Val5, Val6, Val7;
                public byte Val8, Val9, Val10, Val11, Val12, Val13, Val14, Val15;
                public byte Val16, Val17, Val18, Val19, Val20, Val21, Val22, Val23;
                public byte Val24, Val25, Val26, Val27, Val28, Val29, Val30, Val31;
                public byte Val32, Val33, Val34, Val35, Val36, Val37, Val38, Val39;
                public byte Val40, Val41, Val42, Val43, Val44, Val45, Val46, Val47;
                public byte Val48, Val49, Val50, Val51, Val52, Val53, Val54, Val55;
                public byte Val56, Val57, Val58, Val59, Val60, Val61, Val62, Val63;

                public uint Length()
                {
                    return 64u;
                }

                public byte[] Reserved
                {
                    get { return StandardTypes.GetArrayFromStruct<ReservedArray, byte>(this); }
                    set { StandardTypes.AssignArrayToStruct<ReservedArray, byte>(ref this, value); }
                }
            }
        }

        /// <summary>
        /// Reply to GetExtendedInfoCutTheTop. CttStartDateSec follows the StandardBoolStatus flag
        /// directly. With Pack = 1, the ushort CttReductionMv leaves the next uint unaligned.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ExtendedCttInfo
        {
            public StandardTypes.StandardBoolStatus CttDisable;
            public uint CttStartDateSec;
            public ushort CttReductionMv;
            public uint CttLastUpdateSec;
            public uint EqvTimeAtHvtSec;
            public uint EqvTimeAtHvtInBpmSec;
            public BatteryRnRNvmDataArray BatteryRnRNvmData;
            public ReservedArray Reserved;

            /// <summary>
            /// 32 inline bytes, passed on as they are. Keep the field count and Length() equal.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct BatteryRnRNvmDataArray
            {
                public byte Val0, Val1, Val2, Val3, Val4, Val5, Val6, Val7;
                public byte Val8, Val9, Val10, Val11, Val12, Val13, Val14, Val15;
                public byte Val16, Val17, Val18, Val19, Val20, Val21, Val22, Val23;
                public byte Val24, Val25, Val26, Val27, Val28, Val29, Val30, Val31;

                public uint Length()
                {
                    return 32u;
                }

                public byte[] BatteryRnRNvmData
                {
                    get { return StandardTypes.GetArrayFromStruct<BatteryRnRNvmDataArray, byte>(this); }
                    set { StandardTypes.AssignArrayToStruct<BatteryRnRNvmDataArray, byte>(ref this, value); }
                }
            }

            /// <summary>
            /// 32 reserved bytes here, not 64.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct ReservedArray
            {
                public byte Val0, Val1, Val2, Val3, Val4, Val5, Val6, Val7;
                public byte Val8, Val9, Val10, Val11, Val12, Val13, Val14, Val15;
                public byte Val16, Val17, Val18, Val19, Val20, Val21, Val22, Val23;
                public byte Val24, Val25, Val26, Val27, Val28, Val29, Val30, Val31;

                public uint Length()
                {
                    return 32u;
                }

                public byte[] Reserved
                {
                    get { return StandardTypes.GetArrayFromStruct<ReservedArray, byte>(this); }
                    set { StandardTypes.AssignArrayToStruct<ReservedArray, byte>(ref this, value); }
                }
            }
        }

        /// <summary>
        /// Reply to GetExtendedInfoPredictiveChargeControl. CurrentHourlyPredictions always has 24
        /// slots, whatever ValidPredictionCount holds.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ExtendedPccInfo
        {
            public uint PauseTimeoutTimeUtcSec;
            public uint LastPredictionUpdateTimeUtcSec;
            public StandardTypes.StandardBoolStatus FeatureSupported;
            public StandardTypes.StandardBoolStatus FeatureEnabled;
            public PccState State;
            public byte ValidPredictionCount;
            public CurrentHourlyPredictionsArray CurrentHourlyPredictions;
            public ReservedArray Reserved;

            /// <summary>
            /// 24 slots, matching Constants.BatteryMaxPccPredictionCount.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct CurrentHourlyPredictionsArray
            {
                public byte Val0, Val1, Val2, Val3, Val4, Val5, Val6, Val7;
                public byte Val8, Val9, Val10, Val11, Val12, Val13, Val14, Val15;
                public byte Val16, Val17, Val18, Val19, Val20, Val21, Val22, Val23;

                public uint Length()
                {
                    return 24u;
                }

                public byte[] CurrentHourlyPredictions
                {
                    get { return StandardTypes.GetArrayFromStruct<CurrentHourlyPredictionsArray, byte>(this); }
                    set { StandardTypes.AssignArrayToStruct<CurrentHourlyPredictionsArray, byte>(ref this, value); }
                }
            }

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct ReservedArray
            {
                public byte Val0, Val1, Val2, Val3, Val4, Val5, Val6, Val7;
                public byte Val8, Val9, Val10, Val11, Val12, Val13, Val14, Val15;
                public byte Val16, Val17, Val18, Val19, Val20, Val21, Val22, Val23;
                public byte Val24, Val25, Val26, Val27, Val28, Val29, Val30, Val31;
                public byte Val32, Val33, Val34, Val35, Val36, Val37, Val38, Val39;
                public byte Val40, Val41, Val42, Val43, Val44, Val45, Val46, Val47;
                public byte Val48, Val49, Val50, Val51, Val52, Val53, Val54, Val55;
                public byte Val56, Val57, Val58, Val59, Val60, Val61, Val62, Val63;

                public uint Length()
                {
                    return 64u;
                }

                public byte[] Reserved
                {
                    get { return StandardTypes.GetArrayFromStruct<ReservedArray, byte>(this); }
                    set { StandardTypes.AssignArrayToStruct<ReservedArray, byte>(ref this, value); }
                }
            }
        }

        /// <summary>
        /// Success is 0, the value found in a zero-initialized ResponsePacket.
        /// </summary>
        public enum AuthMsgRsp : byte
        {
            AuthMsgRspSuccess = 0,
            AuthMsgRspErrorUnauthorized = 1,
            AuthMsgRspErrorGeneral = 2,
        }

        /// <summary>
        /// Unknown is 0, so a zeroed ExtendedGeneralCustomInfo reads as Unknown.
        /// </summary>
        public enum AuthenticationStatus : byte
        {
            AuthenticationStatusUnknown = 0,
            AuthenticationStatusUnauthenticated = 1,
            AuthenticationStatusAuthenticated = 2,
        }

        /// <summary>
        /// Payload of CommandPacket.WirelessBladeAlgoValues. Three bytes precede the uint, so
        /// TerminalCurrent sits unaligned at offset 3, for 7 bytes in total. The reply is a
        /// StandardTypes.StandardResponseStatus.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BladeAlgoValues
        {
            public byte HostBladeRsocDelta;
            public byte BladeRsocFloor;
            public byte BladeDischargeRsocThreshold;
            public uint TerminalCurrent;
        }

        /// <summary>
        /// 16-bit minutes, so the value tops out at 65535 min, about 45.5 days. This type is shared
        /// by SetBpmAccumulatingTime and the replies to GetBpmAccumulatingTime and
        /// GetBpmCpAccumulatingTime.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BpmAccTime
        {
            public ushort TimeMin;
        }

        /// <summary>
        /// The 32-bit counterpart used by BpmSetCpCount.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BpmCpCount
        {
            public uint TimeMin;
        }

        /// <summary>
        /// Reply to GetBpmSettings, 14 bytes in total. Ten single-byte fields put EntryTimeoutSec
        /// at offset 10. ReentryDefaultTimeoutSec is a byte, so it cannot exceed 255 s.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BpmSettings
        {
            public byte Version;
            public byte MaxRsocPct;
            public byte MinRsocPct;
            public byte CpUserAccumulationRsocPct;
            public byte CpUserClearAccumulationRsocPct;
            public byte ReentryDefaultTimeoutSec;
            public byte AccumulationWindowSizeDays;
            public byte AccumulationRsocPct;
            public byte EntryRsocPct;
            public byte MaxExitCount;
            public uint EntryTimeoutSec;
        }

        /// <summary>
        /// The values are single bits, and no member is 0. A zeroed field therefore matches no
        /// name.
        /// </summary>
        public enum BpmStatus : byte
        {
            BpmStatusActive = 1,
            BpmStatusAccumulating = 2,
            BpmStatusIdle = 4,
        }

        /// <summary>
        /// Three names for the same 4 bytes, with no conversion between them.
        /// InfoExtended.PowerUnit decides whether the number is mWh or mAh. For example, 45000
        /// written to CapacityMwh reads back as 45000 from CapacityMah.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public struct Capacity
        {
            [FieldOffset(0)]
            public uint CapacityMwh;
            [FieldOffset(0)]
            public uint CapacityMah;
            [FieldOffset(0)]
            public uint _Capacity;
        }

        /// <summary>
        /// 16-bit, so the value tops out at 65535 mWh (65.5 Wh). CapacityU32Mwh is the 32-bit form.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CapacityMwh
        {
            public ushort _CapacityMwh;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CapacityU32Mwh
        {
            public uint _CapacityU32Mwh;
        }

        /// <summary>
        /// Unsigned 16-bit. This type is used for GetRequestMa and ChargerGetChargeCurrentMa,
        /// unlike the signed Current used for pack current.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ChargeCurrent
        {
            public ushort CurrentMa;
        }

        /// <summary>
        /// ChargeModeNoBattery is 0, which is the value of a zeroed ExtendedGeneralCustomInfo.
        /// ChargeModeMax follows the last mode.
        /// </summary>
        public enum ChargeMode : byte
        {
            ChargeModeNoBattery = 0,
            ChargeModeRevive = 1,
            ChargeModeMfgDebug = 2,
            ChargeModeMfgLvl = 3,
            ChargeModeBpm = 4,
            ChargeModeKiosk = 5,
            ChargeModeTimeout = 6,
            ChargeModeBsp = 7,
            ChargeModeEmulation = 8,
            ChargeModeNormal = 9,
            ChargeModePcc = 10,
            ChargeModeFccDropMitigation = 11,
            ChargeModeUserSetLimitPct = 12,
            ChargeModeMax = 13,
        }

        /// <summary>
        /// Payload of CmdBct. The percentage is a full uint, and the reply is in seconds.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ChargeTime
        {
            public uint ChargeLevelPct;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ChargerCurrent
        {
            public uint ChargerCurrentMa;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ChargerDynamicPwrInfo
        {
            public ushort DynamicPwrMw;
        }

        /// <summary>
        /// The enum itself is the one-byte payload of CommandPacket.ChargerForceBatDrvOff. 0
        /// resumes normal behaviour.
        /// </summary>
        public enum ChargerForceBatDrvOff : byte
        {
            ChargerForceBatDrvOffFunctionalityResumed = 0,
            ChargerForceBatDrvOffForcedOff = 1,
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ChargerVoltage
        {
            public uint ChargerVoltageMv;
        }

        /// <summary>
        /// All members start at offset 0, so the struct is as large as its largest member: at least
        /// the 48 bytes of BpmWindowSize. Only the member named after the CommandId being sent
        /// holds meaningful bytes. Writing any member overwrites the leading bytes of all the
        /// others.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct CommandPacket
        {
            [FieldOffset(0)]
            public Capacity CmdBtp;
            [FieldOffset(0)]
            public Rate CmdBtm;
            [FieldOffset(0)]
            public ChargeTime CmdBct;
            /// <summary>
            /// Mode at offset 0, with the 4-byte settings union at offset 1.
            /// </summary>
            [FieldOffset(0)]
            public SetUserChargeModeCmd SetUserChargeMode;
            [FieldOffset(0)]
            public StandardTypes.StandardBoolStatus DisableBpm;
            [FieldOffset(0)]
            public StandardTypes.RegU8 ReadChargerReg;
            [FieldOffset(0)]
            public StandardTypes.RegU8 ReadBatteryReg;
            [FieldOffset(0)]
            public uint Shutdown;
            [FieldOffset(0)]
            public byte DeprecatedadcCalibrate;
            [FieldOffset(0)]
            public Voltage ChargerSetUvthMv;
            [FieldOffset(0)]
            public ReadFuelGaugeData MacBlockRead;
            [FieldOffset(0)]
            public ReadFuelGaugeData DataFlashRead;
            [FieldOffset(0)]
            public PccPrediction PccPredictionUpdate;
            [FieldOffset(0)]
            public Battery.PccFeatureEnable PccFeatureEnable;
            [FieldOffset(0)]
            public Battery.PccFeatureSupportEnable PccFeatureSupportEnable;
            [FieldOffset(0)]
            public PowerMode SetPowerMode;
            /// <summary>
            /// The four SOC setters share a one-byte percentage. This includes SetMinSoc and
            /// SetMaxSoc, which are not manufacturing-mode commands.
            /// </summary>
            [FieldOffset(0)]
            public MfgStateOfCharge SetMfgModeMinSoc;
            [FieldOffset(0)]
            public MfgStateOfCharge SetMfgModeMaxSoc;
            [FieldOffset(0)]
            public MfgStateOfCharge SetMinSoc;
            [FieldOffset(0)]
            public MfgStateOfCharge SetMaxSoc;
            [FieldOffset(0)]
            public WriteRead ChargerWriteReg;
            [FieldOffset(0)]
            public WriteRead WriteReg;
            [FieldOffset(0)]
            public ushort SdbDebugSetFu;
            [FieldOffset(0)]
            public uint SetMessageSec;
            [FieldOffset(0)]
            public Battery.ChargerForceBatDrvOff ChargerForceBatDrvOff;
            [FieldOffset(0)]
            public BpmAccTime SetBpmAccumulatingTime;
            [FieldOffset(0)]
            public BpmWindowSize BpmSetWindow;
            [FieldOffset(0)]
            public CttTime CttSet;
            [FieldOffset(0)]
            public SetDay BpmSetDay;
            [FieldOffset(0)]
            public CttNode CttRevert;
            [FieldOffset(0)]
            public LevellingMode BlmDisableEnable;
            [FieldOffset(0)]
            public ChargerCurrent ChargerSetCurrent;
            [FieldOffset(0)]
            public ChargerVoltage ChargerSetVoltage;
            [FieldOffset(0)]
            public BpmCpCount BpmSetCpCount;
            [FieldOffset(0)]
            public Startbatterystresstestcmd StartBatteryStressTest;
            [FieldOffset(0)]
            public ForceDischargeOff ForceBatDischargeOff;
            [FieldOffset(0)]
            public BladeAlgoValues WirelessBladeAlgoValues;
            /// <summary>
            /// 16-bit here, so at most 65535. InfoExtended.CycleCount is a uint.
            /// </summary>
            [FieldOffset(0)]
            public ushort SetCycleCount;
        }

        /// <summary>
        /// A 4-byte reply in which only 0 and 1 are named.
        /// </summary>
        public enum CttHvtConsistency : uint
        {
            CttHvtConsistencyNotConsistent = 0u,
            CttHvtConsistencyConsistent = 1u,
        }

        /// <summary>
        /// Payload of CttRevert, a 16-bit index.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CttNode
        {
            public ushort CttNodeIndex;
        }

        /// <summary>
        /// A 32-bit minute count, used both as the CttSet payload and in the CttGetHvt and
        /// CttGetGaugeHvt replies.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CttTime
        {
            public uint TimeMin;
        }

        /// <summary>
        /// Signed 16-bit, range -32768 to 32767 mA. It is used for GetPackCurrentMa and
        /// GetPackAvgCurrentMa.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Current
        {
            public short CurrentMa;
        }

        /// <summary>
        /// Device Status - bitwise power states of the battery device.
        /// -Valid range: 
        /// > DeviceStatus::DeviceStatusNone: not enabled/okay and no battery present; 
        /// > 0x1-0xF: all falgs enabled/okay; 
        /// > 0x80000000: device error;
        /// </summary>
        public enum DeviceStatus : uint
        {
            /// <summary>
            /// These are bit flags that may be combined. None is 0, so testing
            /// HasFlag(DeviceStatusNone) is always true.
            /// </summary>
            DeviceStatusNone = 0u,
            DeviceStatusDevicePresent = 1u,
            DeviceStatusDeviceEnabled = 2u,
            DeviceStatusDeviceShow = 4u,
            DeviceStatusDeviceOkay = 8u,
            DeviceStatusBatteryPresent = 16u,
            /// <summary>
            /// 2147483648 is 0x80000000, bit 31 alone.
            /// </summary>
            DeviceStatusBatteryError = 2147483648u,
        }

        /// <summary>
        /// 0 is Invalid, so a zeroed field reads as Invalid. The levels run from 1 to 19, and Max
        /// is 20.
        /// </summary>
        public enum DischargeRateEwmaLevel : byte
        {
            DischargeRateEwmaLevelInvalid = 0,
            DischargeRateEwmaLevel1 = 1,
            DischargeRateEwmaLevel2 = 2,
            DischargeRateEwmaLevel3 = 3,
            DischargeRateEwmaLevel4 = 4,
            DischargeRateEwmaLevel5 = 5,
            DischargeRateEwmaLevel6 = 6,
            DischargeRateEwmaLevel7 = 7,
            DischargeRateEwmaLevel8 = 8,
            DischargeRateEwmaLevel9 = 9,
            DischargeRateEwmaLevel10 = 10,
            DischargeRateEwmaLevel11 = 11,
            DischargeRateEwmaLevel12 = 12,
            DischargeRateEwmaLevel13 = 13,
            DischargeRateEwmaLevel14 = 14,
            DischargeRateEwmaLevel15 = 15,
            DischargeRateEwmaLevel16 = 16,
            DischargeRateEwmaLevel17 = 17,
            DischargeRateEwmaLevel18 = 18,
            DischargeRateEwmaLevel19 = 19,
            DischargeRateEwmaLevelMax = 20,
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Drain
        {
            public uint DrainMw;
        }

        /// <summary>
        /// Reply to GetDynamicDischargeRateInfo. The 4-byte IEEE float comes first. The offsets
        /// after ThresholdTriggered depend on the width of StandardTypes.StandardBoolStatus.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DynamicDischargeRateInfo
        {
            public float PrevDischargeEwmama;
            public StandardTypes.StandardBoolStatus ThresholdTriggered;
            public uint Taums;
            public ushort DischargeratethresholdmA;
            public ushort HysteresismA;
            public byte Outputlvl;
        }

        /// <summary>
        /// 8 bytes: a version word followed by the energy total in mWh.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EnergyTelemetryData
        {
            public uint Version;
            public uint SystemEnergyMwh;
        }

        /// <summary>
        /// The enum itself is the one-byte payload of ForceBatDischargeOff. 0 resumes normal
        /// behaviour.
        /// </summary>
        public enum ForceDischargeOff : byte
        {
            ForceDischargeOffFunctionalityResumed = 0,
            ForceDischargeOffForcedOff = 1,
        }

        /// <summary>
        /// A raw 32-bit register value, shared by the five status-register replies from 0x35 to
        /// 0x39.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FuelGaugeData
        {
            public uint BatteryDataBytes;
        }

        /// <summary>
        /// 10 bytes in total. CurrentMode is at offset 4, PreviousMode at 5 and the 4-byte
        /// ModeStatus union at 6.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct GetUserChargeModeRsp
        {
            public uint ModesSupported;
            public UserChargeMode CurrentMode;
            public UserChargeMode PreviousMode;
            public UserChargeModeStatus ModeStatus;
        }

        /// <summary>
        /// A 4-byte payload, although only 0 and 1 are named.
        /// </summary>
        public enum LevellingMode : uint
        {
            LevellingModeDisable = 0u,
            LevellingModeEnable = 1u,
        }

        /// <summary>
        /// A one-byte percentage, so 0 to 255 fits.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct MfgStateOfCharge
        {
            public byte SocPct;
        }

        /// <summary>
        /// Command and Response share the same storage. Once a reply is written into Response, the
        /// request bytes are gone, so read anything needed from Command before that happens. The
        /// size is that of the larger of the two.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct PacketData
        {
            [FieldOffset(0)]
            public CommandPacket Command;
            [FieldOffset(0)]
            public ResponsePacket Response;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PccFeatureEnable
        {
            public StandardTypes.StandardBoolStatus BatteryPccFeatureEnable;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PccFeatureSupportEnable
        {
            public StandardTypes.StandardBoolStatus BatteryPccFeatureSupportEnable;
        }

        /// <summary>
        /// A one-byte state in which 0 means Disengaged.
        /// </summary>
        public enum PccState : byte
        {
            PccStateDisengaged = 0,
            PccStateEngaged = 1,
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Power
        {
            public uint PowerMw;
        }

        /// <summary>
        /// Reply to GetChargeLevels, 10 bytes in total. RsocPct is 16-bit, which puts the two uint
        /// fields at offsets 2 and 6.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PowerLevels
        {
            public ushort RsocPct;
            public uint RemainingChargeMw;
            public uint FullChargeMw;
        }

        /// <summary>
        /// A 4-byte payload. Active is 0, so a zeroed packet selects Active.
        /// </summary>
        public enum PowerMode : uint
        {
            PowerModeActive = 0u,
            PowerModeIdle = 1u,
            PowerModeDormant = 2u,
            PowerModeShip = 3u,
            PowerModeAuto = 4u,
        }

        /// <summary>
        /// Selects whether the Capacity and Rate numbers are read as mWh/mW or as mAh/mA. The same
        /// field is used for both interpretations.
        /// </summary>
        public enum PowerUnit : uint
        {
            PowerUnitCapacityInMwhChargeInMw = 0u,
            PowerUnitCapacityInMahChargeInMa = 1u,
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PsuAdapterRating
        {
            public uint RatingMw;
        }

        /// <summary>
        /// One byte. 0 means the type is unknown.
        /// </summary>
        public enum PsuConnectionType : byte
        {
            PsuConnectionTypeUnknown = 0,
            PsuConnectionTypeSurflink = 1,
            PsuConnectionTypeUsbc = 2,
            PsuConnectionTypeBarrel = 3,
        }

        /// <summary>
        /// Reply to GetPsuGeneralInfo. The one-byte NumberOfPowerPorts at offset 8 leaves
        /// TotalPortConsumerPowerMw at offset 9, unaligned. ActivePsuConnectionType is at offset 21
        /// and ActivePsuIsDock at 22. The cable current follows the flag, so its offset depends on
        /// the width of StandardBoolStatus.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PsuGeneralInfo
        {
            /// <summary>
            /// Inadequate PSU wattage.
            /// 
            /// zero:   Adequate PSU
            /// non-0:  Inadequate PSU for current platform load (mW).  Same as RecommendedPsuWattage, but before PSU Slow Charging remediation is taken.  
            /// The platform may disregard this field when performing power remediation actions.  Always 0 if there is no connected PSU.
            /// </summary>
            public uint InadequatePsuPowerMw;
            /// <summary>
            /// Recommended PSU wattage.
            /// 
            /// zero:   Adequate PSU
            /// non-0:  Recommended wattage in mW for PSU to prevent host slow charging.  
            ///         The value may drop to zero once power remediation actions have been taken after the inadequate PSU is attached.
            /// </summary>
            public uint RecommendedPsuPowerMw;
            /// <summary>
            /// Number of active power ports.  Excludes all unpowered ports in Host Controllers.
            /// </summary>
            public byte NumberOfPowerPorts;
            /// <summary>
            /// Total power consumption (mW) of all port consumer devices, i.e. NOT PSUs.
            /// </summary>
            public uint TotalPortConsumerPowerMw;
            /// <summary>
            /// Power (mW) of the active PSU.
            /// </summary>
            public uint ActivePsuMaxPowerCapabilityMw;
            /// <summary>
            /// Voltage capability (mV) of the active PSU.
            /// </summary>
            public ushort ActivePsuVoltageCapabilityMv;
            /// <summary>
            /// Maximum current capability (mA) of the active PSU.
            /// </summary>
            public short ActivePsuMaxCurrentCapabilityMa;
            /// <summary>
            /// Connection type of the active PSU.
            /// </summary>
            public PsuConnectionType ActivePsuConnectionType;
            /// <summary>
            /// Indicates if the active PSU is a true dock or not.
            /// </summary>
            public StandardTypes.StandardBoolStatus ActivePsuIsDock;
            /// <summary>
            /// Maximum current capability (mA) of the active PSU's cable.
            /// </summary>
            public uint ActivePsuCableCurrentCapabilityMa;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PsuSlowChargingThreshold
        {
            public uint ThresholdMw;
        }

        /// <summary>
        /// A 4-byte reply. 0 means not present.
        /// </summary>
        public enum PsuStatus : uint
        {
            PsuStatusNotPresent = 0u,
            PsuStatusPresent = 1u,
        }

        /// <summary>
        /// One entry of PsuTransitionEventsRsp: the attach flag followed by a 32-bit seconds count.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PsuTransitionEvent
        {
            public StandardTypes.StandardBoolStatus IsPsuAttached;
            public uint UtcTimeSec;
        }

        /// <summary>
        /// Three names for the same 4 bytes, with no conversion between them. PowerUnit decides
        /// whether the number is mW or mA.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public struct Rate
        {
            [FieldOffset(0)]
            public uint RateMw;
            [FieldOffset(0)]
            public uint RateMa;
            [FieldOffset(0)]
            public uint _Rate;
        }

        /// <summary>
        /// Request for MacBlockRead and DataFlashRead, 3 bytes in total. DataLengthBytes is a byte,
        /// but the reply buffer is the 32-byte ManufacturerInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ReadFuelGaugeData
        {
            public ushort Address;
            public byte DataLengthBytes;
        }

        /// <summary>
        /// A 16-bit percentage. StateOfCharge is a uint and MfgStateOfCharge is a byte, so each
        /// reply keeps its own width.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RelativeSoc
        {
            public ushort SocPct;
        }

        /// <summary>
        /// All members start at offset 0, so the struct is at least the 119 bytes of InfoExtended.
        /// Only the member named after the command that produced the reply holds meaningful bytes.
        /// Reading any other member reinterprets the same bytes.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct ResponsePacket
        {
            /// <summary>
            /// GetRevid is 16-bit, whereas ChargerGetRevid is a single byte.
            /// </summary>
            [FieldOffset(0)]
            public ushort GetRevid;
            [FieldOffset(0)]
            public DeviceStatus CmdSta;
            [FieldOffset(0)]
            public InfoExtended CmdBix;
            [FieldOffset(0)]
            public Status CmdBst;
            /// <summary>
            /// CmdBtm and CmdBct answer in seconds, although their requests carry a rate and a
            /// percentage.
            /// </summary>
            [FieldOffset(0)]
            public StandardTypes.Seconds CmdBtm;
            [FieldOffset(0)]
            public StandardTypes.Seconds CmdBct;
            [FieldOffset(0)]
            public byte ChargerGetRevid;
            [FieldOffset(0)]
            public DataBlock GetFwversion;
            [FieldOffset(0)]
            public GetUserChargeModeRsp GetUserChargeMode;
            [FieldOffset(0)]
            public SetUserChargeModeRsp SetUserChargeMode;
            [FieldOffset(0)]
            public Power GetMaxPower;
            [FieldOffset(0)]
            public StateOfCharge GetPsoc;
            [FieldOffset(0)]
            public PsuStatus GetPsuStatus;
            [FieldOffset(0)]
            public PsuAdapterRating GetPsuAdapterRating;
            [FieldOffset(0)]
            public PsuSlowChargingThreshold GetPsuSlowChargingThreshold;
            [FieldOffset(0)]
            public PsuGeneralInfo GetPsuGeneralInfo;
            [FieldOffset(0)]
            public PsuTransitionEventsRsp GetPsuTransitionEvents;
            [FieldOffset(0)]
            public StandardTypes.BatteryProtectionStatus GetProtectionStatus;
            [FieldOffset(0)]
            public DischargeRateEwmaLevel DischargeRateEwmaLvl;
            [FieldOffset(0)]
            public AuthMsgRsp AuthenticateBattery;
            [FieldOffset(0)]
            public MfgStateOfCharge GetMfgModeMinSoc;
            [FieldOffset(0)]
            public MfgStateOfCharge GetMfgModeMaxSoc;
            [FieldOffset(0)]
            public MfgStateOfCharge GetMinSoc;
            [FieldOffset(0)]
            public MfgStateOfCharge GetMaxSoc;
            [FieldOffset(0)]
            public ExtendedGeneralStdInfo GetExtendedInfoGeneralStandard;
            [FieldOffset(0)]
            public ExtendedGeneralCustomInfo GetExtendedInfoGeneralCustom;
            [FieldOffset(0)]
            public ExtendedBpmInfo GetExtendedInfoBatteryProtectionMode;
            [FieldOffset(0)]
            public ExtendedCttInfo GetExtendedInfoCutTheTop;
            [FieldOffset(0)]
            public ExtendedPccInfo GetExtendedInfoPredictiveChargeControl;
            [FieldOffset(0)]
            public Voltage GetCell1VoltageMv;
            [FieldOffset(0)]
            public Voltage GetCell2VoltageMv;
            [FieldOffset(0)]
            public Voltage GetCell3VoltageMv;
            [FieldOffset(0)]
            public Voltage GetCell4VoltageMv;
            /// <summary>
            /// A 16-bit cycle count, unlike the uint in InfoExtended.CycleCount.
            /// </summary>
            [FieldOffset(0)]
            public ushort GetCycleCount;
            [FieldOffset(0)]
            public CapacityMwh GetDesignCapMwh;
            [FieldOffset(0)]
            public CapacityMwh GetFullChargeCapMwh;
            [FieldOffset(0)]
            public Voltage GetPackVoltageMv;
            [FieldOffset(0)]
            public CapacityMwh GetRemainCapMwh;
            [FieldOffset(0)]
            public Voltage GetRequestMv;
            [FieldOffset(0)]
            public ChargeCurrent GetRequestMa;
            [FieldOffset(0)]
            public RelativeSoc GetRsocPct;
            [FieldOffset(0)]
            public FuelGaugeData GetOperatingStatusReg;
            [FieldOffset(0)]
            public FuelGaugeData GetChargingStatus;
            [FieldOffset(0)]
            public FuelGaugeData GetGaugingStatus;
            [FieldOffset(0)]
            public FuelGaugeData GetManufacturingStatus;
            [FieldOffset(0)]
            public FuelGaugeData GetSafetyStatus;
            [FieldOffset(0)]
            public ChargeCurrent ChargerGetChargeCurrentMa;
            [FieldOffset(0)]
            public Voltage ChargerGetChargeVoltageMv;
            [FieldOffset(0)]
            public Power PsuGetCapacityMw;
            [FieldOffset(0)]
            public Current GetPackCurrentMa;
            [FieldOffset(0)]
            public Current GetPackAvgCurrentMa;
            [FieldOffset(0)]
            public Temperature GetTempDc;
            [FieldOffset(0)]
            public Drain GetDrain;
            [FieldOffset(0)]
            public PowerLevels GetChargeLevels;
            [FieldOffset(0)]
            public StandardTypes.RegDataU16 ReadChargerReg;
            [FieldOffset(0)]
            public StandardTypes.RegDataU16 ReadBatteryReg;
            [FieldOffset(0)]
            public Voltage AdcVoltageMv;
            [FieldOffset(0)]
            public ManufacturerInfo GetManufacturerData;
            [FieldOffset(0)]
            public DaStatus2 GetDastatus2;
            [FieldOffset(0)]
            public CapacityU32Mwh GetDesignCapU32Mwh;
            [FieldOffset(0)]
            public CapacityU32Mwh GetFullChargeCapU32Mwh;
            [FieldOffset(0)]
            public CapacityU32Mwh GetRemainingCapU32Mwh;
            [FieldOffset(0)]
            public DaStatus1 GetDastatus1;
            [FieldOffset(0)]
            public SdbCapabilities SdbGetCapabilities;
            /// <summary>
            /// This reply and SdbGetPrediction share the one-byte SdbPrediction type.
            /// </summary>
            [FieldOffset(0)]
            public SdbPrediction GetsdbPredictionUpdate;
            [FieldOffset(0)]
            public BpmAccTime GetBpmAccumulatingTime;
            [FieldOffset(0)]
            public TurboPower CmdTpUpdate;
            [FieldOffset(0)]
            public CttTime CttGetHvt;
            [FieldOffset(0)]
            public SdbPrediction SdbGetPrediction;
            [FieldOffset(0)]
            public CttTime CttGetGaugeHvt;
            [FieldOffset(0)]
            public CttHvtConsistency CttGetHvtConsistency;
            [FieldOffset(0)]
            public BpmAccTime GetBpmCpAccumulatingTime;
            [FieldOffset(0)]
            public BpmSettings GetBpmSettings;
            [FieldOffset(0)]
            public ManufacturerInfo MacBlockRead;
            [FieldOffset(0)]
            public ManufacturerInfo DataFlashRead;
            [FieldOffset(0)]
            public EnergyTelemetryData GetEnergyConsumption;
            [FieldOffset(0)]
            public DynamicDischargeRateInfo GetDynamicDischargeRateInfo;
            [FieldOffset(0)]
            public StandardTypes.StandardBoolStatus MaxChargeReached;
            [FieldOffset(0)]
            public StandardTypes.StandardBoolStatus CheckBatteryValidity;
            /// <summary>
            /// SetPowerMode answers with a boolean status, not with the PowerMode it was sent.
            /// </summary>
            [FieldOffset(0)]
            public StandardTypes.StandardBoolStatus SetPowerMode;
            [FieldOffset(0)]
            public uint SetMessageSec;
            [FieldOffset(0)]
            public ChargerDynamicPwrInfo ChargerGetDynamicOutputPwrInfo;
            [FieldOffset(0)]
            public commonstatusrsp StartBatteryStressTest;
            [FieldOffset(0)]
            public commonstatusrsp StopBatteryStressTest;
            [FieldOffset(0)]
            public stresstestinforsp GetBatteryStressTestInfo;
            [FieldOffset(0)]
            public StandardTypes.StandardResponseStatus ForceBatDischargeOff;
            [FieldOffset(0)]
            public StandardTypes.StandardResponseStatus WirelessBladeAlgoValues;
            [FieldOffset(0)]
            public StandardTypes.StandardResponseStatus SetCycleCount;
            [FieldOffset(0)]
            public VirtualfuelgaugeInfo GetExtendedInfoVirtualFuelGauge;
        }

        /// <summary>
        /// 0 and 2 are the only named values, and 1 has no name.
        /// </summary>
        public enum SdbCapabilities : uint
        {
            SdbCapabilitiesNotSupported = 0u,
            SdbCapabilitiesSimpleAgeBalancing = 2u,
        }

        public enum SdbPrediction : byte
        {
            SdbPredictionUnavailable = 0,
            SdbPredictionEngageSdb = 1,
            SdbPredictionPreserveInternal = 2,
        }

        /// <summary>
        /// Payload of BpmSetDay, 8 bytes: two seconds counters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SetDay
        {
            public uint BpmElapsedTimeSec;
            public uint BpmHvtElapsedTimeSec;
        }

        /// <summary>
        /// 5 bytes in total: Mode at offset 0 and the settings union at offset 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SetUserChargeModeCmd
        {
            public UserChargeMode Mode;
            public UserChargeModeSettings ModeSettings;
        }

        /// <summary>
        /// Success is 0, the value found in a zero-initialized ResponsePacket.
        /// </summary>
        public enum SetUserChargeModeRsp : byte
        {
            SetUserChargeModeRspSuccess = 0,
            SetUserChargeModeRspErrorUnknown = 1,
            SetUserChargeModeRspErrorChargeModeUnsupported = 2,
            SetUserChargeModeRspErrorChargeModeSettingsInvalid = 3,
        }

        /// <summary>
        /// 12 bytes in total. The delay between tests is in milliseconds, while the delay between
        /// I2C writes is in microseconds.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Startbatterystresstestcmd
        {
            public uint NumTestLoop;
            public uint DelayBetweenBetweenTestMs;
            public uint DelayBetweenI2cWriteUs;
        }

        /// <summary>
        /// Battery State.
        /// What it means: Reports state of the battery - i.e. charging, discharging, being throttled, etc.  
        /// Valid range:  
        /// > 0x0. None (default), 
        /// > 0x1: Discharging,
        /// > 0x2: Charging
        /// > 0x4: Critical Energy (recoverable power failure),
        /// > 0x8: Battery Limit - i.e. charge limit enabled and charging has been inhibited to preserve battery capacity
        /// </summary>
        public enum State : uint
        {
            /// <summary>
            /// These are bit flags that may be combined. None is 0, so testing HasFlag(StateNone)
            /// is always true.
            /// </summary>
            StateNone = 0u,
            StateDischarging = 1u,
            StateCharging = 2u,
            StateCriticalEnergy = 4u,
            StateBatteryChargeLimitEnabled = 8u,
        }

        /// <summary>
        /// A full uint percentage, used for the GetPsoc reply.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct StateOfCharge
        {
            public uint SocPct;
        }

        /// <summary>
        /// Reply to CmdBst, four 4-byte fields for 16 bytes in total. The upper bound of 0x6400 in
        /// the voltage comment is 25600 mV, or 25.6 V.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Status
        {
            public State BatteryState;

            /// <summary>
            /// Battery Rate - If BatteryState is "discharging", the rate at which the battery is being drained.  If "charging", the rate of charge.
            /// What it means: The rate at which battery is being drained or charged.  
            /// Valid range:  
            /// Min: 0x0
            /// Max: 0xFFFFFFFF
            /// </summary>
            public Rate PresentRate;

            /// <summary>
            /// Battery remaining capacity.
            /// - What it means: The position of the battery, along a scale of zero to full charge.
            /// - Valid range: 0 to full charge (see BatteryInfo::LastFullChargeCapacity)
            /// </summary>
            public Capacity RemCapacity;

            /// <summary>
            /// Present battery voltage
            /// - What it means: The current voltage of the battery.
            /// - Valid range: 0x0 - 0x6400 (thousandths of a volt).
            /// </summary>
            public uint PresentVoltageMv;
        }

        /// <summary>
        /// A 4-byte value in which 0 is Primary.
        /// </summary>
        public enum Technology : uint
        {
            TechnologyPrimary = 0u,
            TechnologySecondary = 1u,
        }

        /// <summary>
        /// Unsigned 16-bit here, while the temperatures in ExtendedGeneralCustomInfo and
        /// ExtendedGeneralStdInfo are signed shorts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Temperature
        {
            public ushort TemperatureDc;
        }

        /// <summary>
        /// Reply to CmdTpUpdate, 21 bytes in total. Version is at offset 0 and the 20-byte V1Data
        /// at offset 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TurboPower
        {
            public byte Version;
            public TurboPowerV1Data V1Data;
        }

        /// <summary>
        /// 20 bytes in total: two uints, two ushorts, then two uints.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TurboPowerV1Data
        {
            public uint V1PowerMaxMw;
            public uint V1PpwerSustainedMw;
            public ushort V1ResistanceBatteryHFMohm;
            public ushort V1VoltageBatteryNoLoadMv;
            public uint InoutPowerLimitTopMw;
            public uint RestOfPlatformPowerMw;
        }

        /// <summary>
        /// One byte. AdaptiveProtection is 0, so a zeroed command selects it. MaxSupported follows
        /// the last mode.
        /// </summary>
        public enum UserChargeMode : byte
        {
            UserChargeModeAdaptiveProtection = 0,
            UserChargeModeUserSetLimit = 1,
            UserChargeModeNoLimitWithTimeout = 2,
            UserChargeModeMaxSupported = 3,
        }

        /// <summary>
        /// Both members start at offset 0, so the byte limit is the lowest byte of NoLimitTimeSec
        /// on little-endian hosts. Setting UserSetLimitPct = 80 on a zeroed struct makes
        /// NoLimitTimeSec read 80. Setting it over a previous timeout leaves that timeout's upper
        /// three bytes in place.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public struct UserChargeModeSettings
        {
            [FieldOffset(0)]
            public uint NoLimitTimeSec;
            [FieldOffset(0)]
            public byte UserSetLimitPct;
        }

        /// <summary>
        /// The same overlap as UserChargeModeSettings. UserSetLimitPct shares the lowest byte of
        /// NoLimitTimeLeftSec.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public struct UserChargeModeStatus
        {
            [FieldOffset(0)]
            public uint NoLimitTimeLeftSec;
            [FieldOffset(0)]
            public byte UserSetLimitPct;
        }

        /// <summary>
        /// Single-bit flags in bits 0 to 2.
        /// </summary>
        public enum VfgAdspIntStatus : ushort
        {
            VfgAdspIntStatusUsbcPort0State = 1,
            VfgAdspIntStatusUsbcPort1State = 2,
            VfgAdspIntStatusChargingMode = 4,
        }

        /// <summary>
        /// Values 0 to 8 are error codes in the low four bits, and 16 and above are single-bit
        /// flags. Read the code as (value &amp; 0x0F) and not with HasFlag. Ok is 0, so HasFlag(Ok)
        /// is always true, and code 3 contains the bits of codes 1 and 2.
        /// </summary>
        public enum VfgBatteryStatus : ushort
        {
            VfgBatteryStatusErrorCodeOk = 0,
            VfgBatteryStatusErrorCodeBusy = 1,
            VfgBatteryStatusErrorCodeReservedCmd = 2,
            VfgBatteryStatusErrorCodeUnsupportedCmd = 3,
            VfgBatteryStatusErrorCodeAccessDenied = 4,
            VfgBatteryStatusErrorCodeOverflowUnderflow = 5,
            VfgBatteryStatusErrorCodeBadSize = 6,
            VfgBatteryStatusErrorCodeUnknown = 7,
            VfgBatteryStatusErrorCodeIncomplete = 8,
            VfgBatteryStatusFullDischarged = 16,
            VfgBatteryStatusRelaxMode = 32,
            VfgBatteryStatusInitialized = 64,
            VfgBatteryStatusRemTimeAlarm = 128,
            VfgBatteryStatusRemCapacityAlarm = 256,
            VfgBatteryStatusReservedBit10 = 512,
            VfgBatteryStatusTerminateDischargeAlarm = 1024,
            VfgBatteryStatusOverTemperatureAlarm = 2048,
            VfgBatteryStatusReservedBit13 = 4096,
            VfgBatteryStatusTerminateChargeAlarm = 16384,
            VfgBatteryStatusOverChargedAlarm = 32768,
        }

        /// <summary>
        /// Bits 0 to 2 are flags. 256, 512 and 768 are values of a two-bit field in bits 8 and 9.
        /// Because 768 = 256 | 512, compare (value &amp; 0x300) with the member instead of using
        /// HasFlag.
        /// </summary>
        public enum VfgChargingStatus : ushort
        {
            VfgChargingStatusBatteryPowerOnline = 1,
            VfgChargingStatusBatteryDischarging = 2,
            VfgChargingStatusBatteryCharging = 4,
            VfgChargingStatusSurflinkCharger = 256,
            VfgChargingStatusUsbPort0Charger = 512,
            VfgChargingStatusUsbPort1Charger = 768,
        }

        /// <summary>
        /// Single-bit flags in bits 12 to 14.
        /// </summary>
        public enum VfgOperationalStatus : ushort
        {
            VfgOperationalStatusPermanentFail = 4096,
            VfgOperationalStatusDischargeDisabled = 8192,
            VfgOperationalStatusChargeDisabled = 16384,
        }

        /// <summary>
        /// These are consecutive values 1 to 5 in the upper byte, not flags. Because 1280 = 1024 |
        /// 256, HasFlag would report several revisions at once, so compare whole values.
        /// </summary>
        public enum VfgRevisionStatus : ushort
        {
            VfgRevisionStatusInitialRelease = 256,
            VfgRevisionStatusUsbcSupport = 512,
            VfgRevisionStatusEmulationFlagsSupport = 768,
            VfgRevisionStatusReviveModeSupport = 1024,
            VfgRevisionStatusDesignCapacitySupport = 1280,
        }

        /// <summary>
        /// Single-bit flags in bits 0 to 2.
        /// </summary>
        public enum VfgSamIntStatus : ushort
        {
            VfgSamIntStatusSurfaceConnect = 1,
            VfgSamIntStatusChargingInfo = 2,
            VfgSamIntStatusVfgStatusReg = 4,
        }

        /// <summary>
        /// Single-bit flags in bits 0 to 6.
        /// </summary>
        public enum VfgStatus : ushort
        {
            VfgStatusSurfaceConnectState = 1,
            VfgStatusBatteryDetect = 2,
            VfgStatusBatteryTypeLion = 4,
            VfgStatusBatteryTypeEmulation = 8,
            VfgStatusReviveMode = 16,
            VfgStatusForceBatteryDischarge = 32,
            VfgStatusThrottleBoot = 64,
        }

        /// <summary>
        /// Bits 0 and 1 are flags. The charger type is a three-bit field in bits 2 to 4 (mask
        /// 0x1C), holding 1 to 7 shifted left by 2. Because Cdp (12) = Sdp | Dcp and Pd (28) sets
        /// all three bits, compare (value &amp; 0x1C) with the member instead of using HasFlag.
        /// </summary>
        public enum VfgUsbcStatus : ushort
        {
            VfgUsbcStatusAttached = 1,
            VfgUsbcStatusPdCapable = 2,
            VfgUsbcStatusChargerTypeSdp = 4,
            VfgUsbcStatusChargerTypeDcp = 8,
            VfgUsbcStatusChargerTypeCdp = 12,
            VfgUsbcStatusChargerTypeInvalid = 16,
            VfgUsbcStatusChargerTypeC1P5 = 20,
            VfgUsbcStatusChargerTypeC3 = 24,
            VfgUsbcStatusChargerTypePd = 28,
        }

        /// <summary>
        /// Reply to GetExtendedInfoVirtualFuelGauge: 32 fields of 2 bytes each, 64 bytes in total.
        /// Each offset is twice the field's position, so BatStatus sits at 22 and RsocPct at 24.
        /// Inserting a field shifts everything after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct VirtualfuelgaugeInfo
        {
            public short WhoAmI;
            public VfgRevisionStatus Revision;
            public VfgStatus VfgStatus;
            public VfgSamIntStatus IntStatus;
            public VfgAdspIntStatus AdspStatus;
            public ushort DesignCapacityMwh;
            public short TemperatureTempDk;
            public short VoltageMv;
            public short CurrentMa;
            public short ChgVoltageMv;
            public short ChgCurrentMa;
            public VfgBatteryStatus BatStatus;
            public ushort RsocPct;
            /// <summary>
            /// Unsigned 16-bit, so the two capacities top out at 65535.
            /// </summary>
            public ushort RemainingCapacityMw;
            public ushort FullChargeCapacityMw;
            public VfgOperationalStatus OpStatus;
            public VfgChargingStatus ChgStatus;
            public short ChgrVoltageMv;
            public short ChgrCurrentMa;
            public short ChgrICLMa;
            public short FchgVoltageMv;
            public short FchgCurrentMa;
            public short SlVoltageMv;
            public short SlCurrentMa;
            public short Usbc0VoltageMv;
            public short Usbc0CurrentMa;
            public VfgUsbcStatus Usbc0Status;
            public short Usbc0MaxPowerMw;
            public short Usbc1VoltageMv;
            public short Usbc1CurrentMa;
            public VfgUsbcStatus Usbc1Status;
            public short Usbc1MaxPowerMw;
        }

        /// <summary>
        /// Unsigned 16-bit, range 0 to 65535 mV. It is shared by the cell, pack, request, charger
        /// and ADC replies and by the ChargerSetUvthMv payload.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Voltage
        {
            public ushort VoltageMv;
        }

        /// <summary>
        /// Payload of ChargerWriteReg and WriteReg, 3 bytes in total. Reg takes one byte, so Data
        /// sits unaligned at offset 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct WriteRead
        {
            public byte Reg;
            public ushort Data;
        }

        /// <summary>
        /// 4-byte reply shared by StartBatteryStressTest and StopBatteryStressTest.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct commonstatusrsp
        {
            public uint McuStatus;
        }

        /// <summary>
        /// Reply to GetBatteryStressTestInfo: five uints, 20 bytes, with McuStatus first as in
        /// commonstatusrsp.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct stresstestinforsp
        {
            public uint McuStatus;
            public uint LoopCnt;
            public uint NumTestFailedDataNotValid;
            public uint NumTestFailedI2cNack;
            public uint NumTestFailed;
        }
    }
}
