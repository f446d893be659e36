/*
 * Defines the fixed-width enums and packed structs of a binary message format, plus the bit-field
 * and marshaling helpers those structs call. Each enum's underlying type and each Pack = 1 layout
 * fix the exact byte width and offset a value takes in a buffer, so the types can be copied to and
 * from raw bytes with Marshal. A packet is built as SshOverHidPacket: a 4-byte SshOverHidHeader,
 * an 8-byte SshHeader whose byte offsets Constants repeats as numbers, then a 52-byte
 * PayloadArray. Bit-packed types such as ProductInfoFields, SshHidPacketBits and FirmwareVersion
 * expose sub-fields through properties that call the static BitField overloads on one backing
 * integer. PayloadArray converts itself to and from a byte array through GetArrayFromStruct and
 * AssignArrayToStruct.
 */
using System;
using System.Runtime.InteropServices;

namespace SurfaceCommonHeaders
{
    /// <summary>
    /// Serves only as a container: every enum and struct is nested, so callers write
    /// StandardTypes.DeviceId and so on, while the nested structs call the static BitField and
    /// array helpers without qualifying them.
    /// </summary>
    public static class StandardTypes
    {
        /// <summary>
        /// Same false and true pair as StandardBoolStatus, but four bytes wide; choose the one
        /// whose width matches the field being read, because the numeric values alone do not tell
        /// them apart.
        /// </summary>
        public enum Standard32BoolStatus : UInt32
        {
            Standard32BoolStatusFalse = 0,
            Standard32BoolStatusTrue = 1,
        }

        /// <summary>
        /// Casting a raw byte to this enum does not reject values other than 0 or 1, so a byte such
        /// as 2 is neither equal to True nor to False; test for the value you need rather than
        /// assuming the other.
        /// </summary>
        public enum StandardBoolStatus : byte
        {
            StandardBoolStatusFalse = 0,
            StandardBoolStatusTrue = 1,
        }

        /// <summary>
        /// Failure is 0, so a zero-initialized response reads as failure, which is the opposite of
        /// the status byte in Constants, where 0x00 means success.
        /// </summary>
        public enum StandardResponseStatus : byte
        {
            StandardResponseStatusFailure = 0,
            StandardResponseStatusSuccess = 1,
        }

        /// <summary>
        /// Four bytes wide like the other posture enums; zero is Desktop, so a zeroed field reads
        /// as desktop rather than as an unknown state.
        /// </summary>
        public enum StudioPostureState : UInt32
        {
            StudioPostureStateDesktop = 0,
            StudioPostureStateCanvas = 1,
        }

        /// <summary>
        /// RuntimeModeMaxModes is a count, not a mode: the valid modes are 0 and 1, so a received
        /// byte can be checked with value &lt; RuntimeModeMaxModes. DebugMode uses the same pattern
        /// with DebugModeModeCount = 5.
        /// </summary>
        public enum RuntimeMode : byte
        {
            RuntimeModeManufacturing = 0,
            RuntimeModeCustomer = 1,
            RuntimeModeMaxModes = 2,
        }

        /// <summary>
        /// Zero is kept for an unknown part, so a default or zeroed byte never names a real storage
        /// chip; each other value identifies one part and must keep its number, since the byte is
        /// compared as stored.
        /// </summary>
        public enum CaldataStorageType : byte
        {
            CaldataStorageTypeUnknown = 0,
            CaldataStorageTypeEepromM24256Xx = 1,
            CaldataStorageTypeEepromM24C32Xx = 2,
            CaldataStorageTypeEepromGt24C128 = 3,
            CaldataStorageTypeEepromM24128Xx = 4,
            CaldataStorageTypeEepromM24512Xx = 5,
            CaldataStorageTypeEepromGt24C256CXx = 6,
            CaldataStorageTypeEepromGt24C512BXx = 7,
            CaldataStorageTypeEepromGt24C32BXx = 8,
            CaldataStorageTypeEepromGt24C32DXx = 9,
        }

        public enum DebugMode : byte
        {
            DebugModeDisabled = 0x00,
            DebugModeDiagnosticRxOnly = 0x01,
            DebugModeDiagnostic = 0x02,
            DebugModeService = 0x03,
            DebugModeFull = 0x04,
            DebugModeModeCount = 0x05,
        }

        /// <summary>
        /// Two bytes wide; zero is Tablet, so a zeroed field decodes as a tablet configuration
        /// rather than as a missing value.
        /// </summary>
        public enum DeviceConfigType : ushort
        {
            DeviceConfigTypeTablet = 0,
            DeviceConfigTypeClosed = 1,
            DeviceConfigTypeLaptop = 2,
            DeviceConfigTypeCanvas = 3,
        }

        /// <summary>
        /// Values 0x00 through 0x11 run without gaps, while 0xFE and 0xFF sit apart at the top of
        /// the byte. SshHeader uses this enum for both TargetId and SourceId, one byte each.
        /// </summary>
        public enum DeviceId : byte
        {
            DeviceIdHost = 0x00,
            DeviceIdSam = 0x01,
            DeviceIdKip = 0x02,
            DeviceIdSamDebug = 0x03,
            DeviceIdSurflink = 0x04,
            DeviceIdDeprecatedBlade = 0x05,
            DeviceIdSkipb = 0x06,
            DeviceIdSmc = 0x07,
            DeviceIdSkipbDebug = 0x08,
            DeviceIdSmcDebug = 0x09,
            DeviceIdIsh = 0x0A,
            DeviceIdEarbudLeft = 0x0B,
            DeviceIdEarbudRight = 0x0C,
            DeviceIdChargingCase = 0x0D,
            DeviceIdPrimary = 0x0E,
            DeviceIdSecondary = 0x0F,
            DeviceIdTouchpad = 0x10,
            DeviceIdDock = 0x11,
            DeviceIdVoid = 0xFE,
            DeviceIdInternal = 0xFF,
        }

        /// <summary>
        /// Each lockable device gets a one-byte code; DeviceLockSetting pairs one of these codes
        /// with a DeviceLockState in two packed bytes.
        /// </summary>
        public enum DeviceLock : byte
        {
            DeviceLockIspFw = 0x00,
            DeviceLockTouchSettings = 0x01,
            DeviceLockTimingController = 0x02,
            DeviceLockCamera = 0x03,
            DeviceLockDigitalMicrophone = 0x04,
            DeviceLockUsbCData = 0x05,
            DeviceLockWwan = 0x06,
            DeviceLockUsbCPort = 0x07,
            DeviceLockPcieUsb = 0x08,
            DeviceLockTypeCover = 0x09,
            DeviceLockWifiBtRadio = 0x0A,
            DeviceLockTrackpad = 0x0B,
        }

        /// <summary>
        /// Pack = 1 with two byte-backed enums gives exactly 2 bytes: Device at offset 0 and State
        /// at offset 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DeviceLockSetting
        {
            public DeviceLock Device; // from SurfaceCommonHeaders::DeviceLock
            public DeviceLockState State; // from SurfaceCommonHeaders::DeviceLockState
        }

        /// <summary>
        /// Unlocked is 0, so a zeroed DeviceLockSetting or DeviceLockValue reads as unlocked rather
        /// than unknown; Unknown has the explicit value 2.
        /// </summary>
        public enum DeviceLockState : byte
        {
            DeviceLockStateUnlocked = 0x00,
            DeviceLockStateLocked = 0x01,
            DeviceLockStateUnknown = 0x02,
            DeviceLockStateAuthenticated = 0x03,
        }

        /// <summary>
        /// Ok is 0, so any non-zero byte in DeviceLockValue.Status is a non-success code; values 4
        /// and up have no name here.
        /// </summary>
        public enum DeviceLockStatus : byte
        {
            DeviceLockStatusOk = 0x00,
            DeviceLockStatusUnknownDevice = 0x01,
            DeviceLockStatusUnknownState = 0x02,
            DeviceLockStatusFailedDeviceLocked = 0x03,
        }

        /// <summary>
        /// Two packed bytes: the status at offset 0, then the state at offset 1, the reverse of
        /// DeviceLockSetting's device-then-state order only in meaning, not in width.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DeviceLockValue
        {
            public DeviceLockStatus Status; // from SurfaceCommonHeaders::DeviceLockStatus
            public DeviceLockState State; // from SurfaceCommonHeaders::DeviceLockState
        }

        public enum DeviceScreenDynamicRange : byte
        {
            DeviceScreenDynamicRangeStd = 0x00,
            DeviceScreenDynamicRangeHigh = 0x01,
            DeviceScreenDynamicRangeUnknown = 0x02,
        }

        public enum DeviceScreenType : byte
        {
            DeviceScreenTypeUnknown = 0x00,
            DeviceScreenTypeOled = 0x01,
            DeviceScreenTypeLcd = 0x02,
        }

        /// <summary>
        /// Unknown is 0xFF rather than 0, so a zeroed byte decodes as 64Gb, not as unknown.
        /// DeviceStorageType and DeviceStorageVendor follow the same rule: their zero value is the
        /// first real entry and 0xFF is unknown.
        /// </summary>
        public enum DeviceStorageCapacity : byte
        {
            DeviceStorageCapacity64Gb = 0x00,
            DeviceStorageCapacity128Gb = 0x01,
            DeviceStorageCapacity256Gb = 0x02,
            DeviceStorageCapacity512Gb = 0x03,
            DeviceStorageCapacity1Tb = 0x04,
            DeviceStorageCapacity2Tb = 0x05,
            DeviceStorageCapacityUnknown = 0xFF,
        }

        public enum DeviceStorageType : byte
        {
            DeviceStorageTypeUfs = 0x00,
            DeviceStorageTypeSsd = 0x01,
            DeviceStorageTypeUnknown = 0xff,
        }

        public enum DeviceStorageVendor : byte
        {
            DeviceStorageVendorHynix = 0x00,
            DeviceStorageVendorMicron = 0x01,
            DeviceStorageVendorSamsung = 0x02,
            DeviceStorageVendorKioxia = 0x03,
            DeviceStorageVendorUnknown = 0xff,
        }

        /// <summary>
        /// Unlike the storage enums, Unknown here is 2, directly after the two real values, and
        /// DeviceScreenDynamicRange does the same.
        /// </summary>
        public enum DeviceTouchScreenCellType : byte
        {
            DeviceTouchScreenCellTypeIn = 0x00,
            DeviceTouchScreenCellTypeOut = 0x01,
            DeviceTouchScreenCellTypeUnknown = 0x02,
        }

        /// <summary>
        /// Four bytes wide, so it matches a 32-bit register or field; only 0 and 1 are named.
        /// </summary>
        public enum GpioPinState : UInt32
        {
            GpioPinStateLow = 0x00,
            GpioPinStateHigh = 0x01,
        }

        /// <summary>
        /// Uninitialized (2) and Unknown (3) are separate values, so code that treats anything not
        /// Open or Closed as one case must check both.
        /// </summary>
        public enum HallLidGpioState : byte
        {
            HallLidGpioStateOpen = 0x00,
            HallLidGpioStateClosed = 0x01,
            HallLidGpioStateUninitialized = 0x02,
            HallLidGpioStateUnknown = 0x03,
        }

        /// <summary>
        /// The numbers in the names run 104 to 109 while the values run 0 to 4; LayoutMax (5) is a
        /// count to bound-check against, not a layout.
        /// </summary>
        public enum KeyboardLayout : byte
        {
            KeyboardLayoutLayout104 = 0x00, // ANSI
            KeyboardLayoutLayout105 = 0x01, // ISO
            KeyboardLayoutLayout106 = 0x02, // JIS
            KeyboardLayoutLayout107 = 0x03, // APEX
            KeyboardLayoutLayout109 = 0x04, // Brazilian ABNT2
            KeyboardLayoutLayoutMax = 0x05,
        }

        /// <summary>
        /// No entry has an explicit value, so they number from 0 in the order written: the 189
        /// entries take 0 through 188 and LegendMax becomes 189. Inserting or removing an entry
        /// anywhere but at the end renumbers every later one, and because the enum is a byte, more
        /// than 66 new entries would no longer fit.
        /// </summary>
        public enum KeyboardLegend : byte
        {
            KeyboardLegendLegendUsEnglish,
            KeyboardLegendLegendChineseTraditionalUs,
            KeyboardLegendLegendCanadianMultilingualStandard,
            KeyboardLegendLegendFrench,
            KeyboardLegendLegendGerman,
            KeyboardLegendLegendChineseSimplifiedUs,
            KeyboardLegendLegendUnitedKingdom,
            KeyboardLegendLegendRussian,
            KeyboardLegendLegendLatinAmerican,
            KeyboardLegendLegendJapanese,
            KeyboardLegendLegendKorean,
            KeyboardLegendLegendUnitedStatesInternational,
            KeyboardLegendLegendBelgianComma,
            KeyboardLegendLegendNordic,
            KeyboardLegendLegendSwissGerman,
            KeyboardLegendLegendPortuguese,
            KeyboardLegendLegendItalian,
            KeyboardLegendLegendSpanish,
            KeyboardLegendLegendThaiKedmanee,
            KeyboardLegendLegendBrazilAbnt,
            KeyboardLegendLegendAlbanian,
            KeyboardLegendLegendArabic101,
            KeyboardLegendLegendArabic102,
            KeyboardLegendLegendArabic102Azerty,
            KeyboardLegendLegendArmenianEasternLegacy,
            KeyboardLegendLegendArmenianPhonetic,
            KeyboardLegendLegendArmenianTypewriter,
            KeyboardLegendLegendArmenianWesternLegacy,
            KeyboardLegendLegendAssameseInscript,
            KeyboardLegendLegendAzeriCyrillic,
            KeyboardLegendLegendAzeriLatin,
            KeyboardLegendLegendBashkir,
            KeyboardLegendLegendBelarusian,
            KeyboardLegendLegendBelgianPeriod,
            KeyboardLegendLegendBelgianFrench,
            KeyboardLegendLegendBengali,
            KeyboardLegendLegendBengaliInscript,
            KeyboardLegendLegendBengaliInscriptLegacy,
            KeyboardLegendLegendBosnianCyrillic,
            KeyboardLegendLegendBulgarian,
            KeyboardLegendLegendBulgarianLatin,
            KeyboardLegendLegendBulgarianPhonTrad,
            KeyboardLegendLegendBulgarianPhonetic,
            KeyboardLegendLegendBulgarianTypewriter,
            KeyboardLegendLegendCanadianFrench,
            KeyboardLegendLegendCanadianFrenchLegacy,
            KeyboardLegendLegendCentralKurdish,
            KeyboardLegendLegendCherokeeNation,
            KeyboardLegendLegendCherokeePhonetic,
            KeyboardLegendLegendChsSingaporeUs,
            KeyboardLegendLegendChtHongKongUs,
            KeyboardLegendLegendChtMacaoSarUs,
            KeyboardLegendLegendCroatian,
            KeyboardLegendLegendCzech,
            KeyboardLegendLegendCzechQwerty,
            KeyboardLegendLegendCzechProgrammers,
            KeyboardLegendLegendDanish,
            KeyboardLegendLegendDevanagariInscript,
            KeyboardLegendLegendDivehiPhonetic,
            KeyboardLegendLegendDivehiTypewriter,
            KeyboardLegendLegendDutch,
            KeyboardLegendLegendEnglishIndia,
            KeyboardLegendLegendEstonian,
            KeyboardLegendLegendFaeroese,
            KeyboardLegendLegendFinish,
            KeyboardLegendLegendFinishWithSami,
            KeyboardLegendLegendGeorgianErgonomic,
            KeyboardLegendLegendGeorgianLegacy,
            KeyboardLegendLegendGeorgianMes,
            KeyboardLegendLegendGeorgianOldAlphabets,
            KeyboardLegendLegendGeorgianQwerty,
            KeyboardLegendLegendGermanIbm,
            KeyboardLegendLegendGreek,
            KeyboardLegendLegendGreek220,
            KeyboardLegendLegendGreek220Latin,
            KeyboardLegendLegendGreek319,
            KeyboardLegendLegendGreek319Latin,
            KeyboardLegendLegendGreekLatin,
            KeyboardLegendLegendGreekPolytonic,
            KeyboardLegendLegendGreenlandic,
            KeyboardLegendLegendGujarati,
            KeyboardLegendLegendHausa,
            KeyboardLegendLegendHawaiian,
            KeyboardLegendLegendHebrew,
            KeyboardLegendLegendHebrewStandard,
            KeyboardLegendLegendHindiTraditional,
            KeyboardLegendLegendHungarian,
            KeyboardLegendLegendHungarian101Key,
            KeyboardLegendLegendIcelandic,
            KeyboardLegendLegendIgbo,
            KeyboardLegendLegendInuktitutLatin,
            KeyboardLegendLegendInuktitutNaqittaut,
            KeyboardLegendLegendIrish,
            KeyboardLegendLegendItalian142,
            KeyboardLegendLegendKannada,
            KeyboardLegendLegendKazakh,
            KeyboardLegendLegendKepali,
            KeyboardLegendLegendKhmer,
            KeyboardLegendLegendKhmerNida,
            KeyboardLegendLegendKyrgyzCyrillic,
            KeyboardLegendLegendLao,
            KeyboardLegendLegendLatvian,
            KeyboardLegendLegendLatvianQwerty,
            KeyboardLegendLegendLisuBasic,
            KeyboardLegendLegendLisuStandard,
            KeyboardLegendLegendLithuanian,
            KeyboardLegendLegendLithuanianIbm,
            KeyboardLegendLegendLithuanianStandard,
            KeyboardLegendLegendLuxembourgish,
            KeyboardLegendLegendMacedonainFyrom,
            KeyboardLegendLegendMacedonainFyromStandard,
            KeyboardLegendLegendMalayalam,
            KeyboardLegendLegendMaltese47Key,
            KeyboardLegendLegendMaltese48Key,
            KeyboardLegendLegendMaori,
            KeyboardLegendLegendMarathi,
            KeyboardLegendLegendMongolianMongolianScript,
            KeyboardLegendLegendMongolianCyrillic,
            KeyboardLegendLegendMyanmar,
            KeyboardLegendLegendNewTaiLue,
            KeyboardLegendLegendNko,
            KeyboardLegendLegendNorwegian,
            KeyboardLegendLegendNorwegianWithSami,
            KeyboardLegendLegendOdia,
            KeyboardLegendLegendOgham,
            KeyboardLegendLegendPashtoAfghanistan,
            KeyboardLegendLegendPersian,
            KeyboardLegendLegendPersianStandard,
            KeyboardLegendLegendPhagsPa,
            KeyboardLegendLegendPolish214,
            KeyboardLegendLegendPolishProgrammers,
            KeyboardLegendLegendPortugueseBrazilAbnt2,
            KeyboardLegendLegendPunjabi,
            KeyboardLegendLegendRomanianLegacy,
            KeyboardLegendLegendRomanianProgrammers,
            KeyboardLegendLegendRomanianStandard,
            KeyboardLegendLegendRussainMnemonic,
            KeyboardLegendLegendRussainTypewriter,
            KeyboardLegendLegendSakha,
            KeyboardLegendLegendSamiExtendedFinlandSweden,
            KeyboardLegendLegendSamiExtendedNorway,
            KeyboardLegendLegendScottishGaelic,
            KeyboardLegendLegendSerbianCyrillic,
            KeyboardLegendLegendSerbianLatin,
            KeyboardLegendLegendSesothoSaLeboa,
            KeyboardLegendLegendSetswana,
            KeyboardLegendLegendSinhala,
            KeyboardLegendLegendSinhalaWij9,
            KeyboardLegendLegendSlovak,
            KeyboardLegendLegendSlovakQwerty,
            KeyboardLegendLegendSlovenian,
            KeyboardLegendLegendSorbianExtended,
            KeyboardLegendLegendSorbianStandard,
            KeyboardLegendLegendSorbianStandardLegacy,
            KeyboardLegendLegendSpanishVariation,
            KeyboardLegendLegendSwedish,
            KeyboardLegendLegendSwedishWithSami,
            KeyboardLegendLegendSwissFrench,
            KeyboardLegendLegendSyriac,
            KeyboardLegendLegendSyriacPhonetic,
            KeyboardLegendLegendTaiLe,
            KeyboardLegendLegendTajik,
            KeyboardLegendLegendTamil,
            KeyboardLegendLegendTatar,
            KeyboardLegendLegendTelugu,
            KeyboardLegendLegendThaiKedmaneeNonShiftlock,
            KeyboardLegendLegendThaiPasttachote,
            KeyboardLegendLegendThaiPasttachoteNonShiftlock,
            KeyboardLegendLegendTibetanPrc,
            KeyboardLegendLegendTifinaghBasic,
            KeyboardLegendLegendTifinaghExtended,
            KeyboardLegendLegendTurkishF,
            KeyboardLegendLegendTurkishQ,
            KeyboardLegendLegendTurkmen,
            KeyboardLegendLegendUkrania,
            KeyboardLegendLegendUkraniaEnhanced,
            KeyboardLegendLegendUnitedKingdomExtended,
            KeyboardLegendLegendUsDvorak,
            KeyboardLegendLegendUsDvorakForLeftHand,
            KeyboardLegendLegendUsDvorakForRightHand,
            KeyboardLegendLegendUrdu,
            KeyboardLegendLegendUsIbmArabic238L,
            KeyboardLegendLegendUyghur,
            KeyboardLegendLegendUyghurLegacy,
            KeyboardLegendLegendUzbekCyrillic,
            KeyboardLegendLegendVietnamese,
            KeyboardLegendLegendWolof,
            KeyboardLegendLegendCanadianBilingual,
            KeyboardLegendLegendYoruba,
            KeyboardLegendLegendMax
        }

        /// <summary>
        /// Values 0 to 6 match ProPostureState and the byte-wide LidState number for number, but
        /// this enum is four bytes wide; Unknown is 0, so a zeroed value reads as unknown.
        /// </summary>
        public enum BookPostureState : UInt32
        {
            BookPostureStateUnknown = 0,
            BookPostureStateDetached = 1,
            BookPostureStateAClosed = 2,
            BookPostureStateBProductivity = 3,
            BookPostureStateCReversed = 4,
            BookPostureStateDReversedClosed = 5,
            BookPostureStateEPortrait = 6,
        }

        /// <summary>
        /// Starts at 2, so 0 and 1 have no name; a zeroed field cast to this enum holds an
        /// undefined value, which Enum.IsDefined reports as false.
        /// </summary>
        public enum LaptopPostureState : UInt32
        {
            LaptopPostureStateClosed = 0x2,
            LaptopPostureStateOpen = 0x3,
        }

        public enum LidState : byte
        {
            LidStateUnknown = 0x00,
            LidStateDetached = 0x01,
            LidStateAClosed = 0x02,
            LidStateBProductivity = 0x03,
            LidStateCReversed = 0x04,
            LidStateDReversedClosed = 0x05,
            LidStateEPortrait = 0x06,
        }

        /// <summary>
        /// Wraps a 32-bit count so it marshals as exactly 4 bytes; the largest value, 4294967295
        /// ms, is about 49.7 days.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct MilliSeconds
        {
            public UInt32 TimeMilliseconds;
        }

        /// <summary>
        /// PostureFormFactorMax (5) is a count for range checks, not a form factor; valid values
        /// are 0 to 4.
        /// </summary>
        public enum PostureFormFactor : UInt32
        {
            PostureFormFactorPro = 0x00,
            PostureFormFactorLaptop = 0x01,
            PostureFormFactorBook = 0x02,
            PostureFormFactorZFold = 0x03,
            PostureFormFactorStudio = 0x04,
            PostureFormFactorMax = 0x05,
        }

        /// <summary>
        /// Bit masks rather than a list: Active is 1, Supported is 2, and both set is 3. The enum
        /// has no Flags attribute, so ToString on 3 prints the number instead of both names.
        /// </summary>
        public enum PostureFormFactorFlags : UInt32
        {
            PostureFormFactorFlagsActive = (1 << 0),
            PostureFormFactorFlagsSupported = (1 << 1),
        }

        public enum ProPostureState : UInt32
        {
            ProPostureStateUnknown = 0,
            ProPostureStateDetached = 1,
            ProPostureStateAClosed = 2,
            ProPostureStateBProductivity = 3,
            ProPostureStateCReversed = 4,
            ProPostureStateDReversedClosed = 5,
            ProPostureStateEPortrait = 6,
        }

        /// <summary>
        /// The values have gaps (0x0008 is followed by 0x000B), so a received UInt16 must be
        /// checked with Enum.IsDefined rather than a range test; the two-byte width matches
        /// ProductInfo.ProductId.
        /// </summary>
        public enum ProductIdType : UInt16
        {
            ProductIdTypeRvp3 = 0x0002,
            ProductIdTypeRvp5 = 0x0003,
            ProductIdTypeRvp10 = 0x0004,
            ProductIdTypeProjecth = 0x0005,
            ProductIdTypeProjectp = 0x0006,
            ProductIdTypeProjectc = 0x0007,
            ProductIdTypeOemla = 0x0008,
            ProductIdTypeOemsh = 0x000B,
            ProductIdTypeOemca = 0x000E,
            ProductIdTypeOemtx = 0x0016,
            ProductIdTypeOemsk = 0x001E,
            ProductIdTypeOemco = 0x0020,
            ProductIdTypeOemok = 0x0023,
            ProductIdTypeOemed = 0x0024,
            ProductIdTypeOemtu = 0x002B,
            ProductIdTypeOemmo = 0x002C,
            ProductIdTypeOemhb = 0x002D,
            ProductIdTypeOemjl = 0x002E,
            ProductIdTypeOemma = 0x002F,
            ProductIdTypeOemti = 0x0032,
            ProductIdTypeOemep = 0x0036,
            ProductIdTypeOemgr = 0x0037,
            ProductIdTypeOemko = 0x0038,
            ProductIdTypeOemqn = 0x0039,
            ProductIdTypeOemby = 0x003A,
            ProductIdTypeOembe = 0x003B,
            ProductIdTypeOemze = 0x003C,
            ProductIdTypeOemwy = 0x003D,
            ProductIdTypeOemsr = 0x0040,
            ProductIdTypeOemct = 0x0042,
            ProductIdTypeOemvl = 0x0047,
            ProductIdTypeOemat = 0x004B,
            ProductIdTypeOemvs = 0x004F,
            ProductIdTypeOemlt = 0x0051,
            ProductIdTypeOemel = 0x0058,
            ProductIdTypeOemlo = 0x005D,
            ProductIdTypeOemin = 0x0060,
            ProductIdTypeOemmk = 0x0061,
            ProductIdTypeOemid = 0x0063,
            ProductIdTypeOemln = 0x0065,
            ProductIdTypeOemsa = 0x0069,
            ProductIdTypeOembc = 0x006B,
            ProductIdTypeOembr = 0x006C,
            ProductIdTypeOemyi = 0x006D,
            ProductIdTypeOemyu = 0x006E,
            ProductIdTypeOemht = 0x0070,
            ProductIdTypeOemcx = 0x0071,
            ProductIdTypeOemmn = 0x0075,
            ProductIdTypeOemml = 0x0078,
            ProductIdTypeOemhp = 0x007B,
            ProductIdType774Lan = 0x007C,
            ProductIdType768Vea = 0x007D,
            ProductIdType819Cra = 0x007E,
            ProductIdType830Qun = 0x0080,
            ProductIdType831Wid = 0x0081,
            ProductIdType812Buo = 0x0082,
            ProductIdType878Poi = 0x0083,
            ProductIdType874Goa = 0x0084,
            ProductIdType912Qul = 0x0086,
            ProductIdType905SLT10 = 0x0087,
            ProductIdType905SLT11 = 0x0088,
            ProductIdType906SLT10 = 0x0089,
            ProductIdType906SLT11 = 0x008A,
        }

        /// <summary>
        /// Pack = 1 gives 8 bytes: Fields at 0, ComponentId at 1, ProductId at 2 and 3, and
        /// Reserved at 4 to 7.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ProductInfo
        {
            public ProductInfoFields Fields;
            public byte ComponentId;
            public ProductIdType ProductId;
            public UInt32 Reserved;
        }

        /// <summary>
        /// One byte split into Bank (bits 0 and 1), Revision (bits 2 and 3) and Milestone (bits 4
        /// to 7). For Backing = 0xA3 (1010 0011) the getters give Bank 3, Revision 0 and Milestone
        /// 10. Setters keep the other bits and drop value bits wider than the field, so setting
        /// Revision to 5 stores only 1.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public struct ProductInfoFields
        {
            [FieldOffset(0)]
            public byte Backing;

            public byte Bank
            {
                get { return BitField(Backing, 2, 0); }
                // The setter rewrites Backing in place through ref, so it takes effect only on a
                // variable or field, not on a copy of the struct.
                set { BitField(ref Backing, value, 2, 0); }
            }

            public byte Revision
            {
                get { return BitField(Backing, 2, 2); }
                set { BitField(ref Backing, value, 2, 2); }
            }

            public byte Milestone
            {
                get { return BitField(Backing, 4, 4); }
                set { BitField(ref Backing, value, 4, 4); }
            }
        }

        /// <summary>
        /// Only one value is defined; it is the first byte of SshHeader, at SshPayloadVersionOffset
        /// 0.
        /// </summary>
        public enum ProtocolVersion : byte
        {
            ProtocolVersionSsh = 0x80,
        }

        /// <summary>
        /// RegDataU16, RegDataU32 and RegU8 each wrap one integer so it marshals at a fixed width
        /// of 2, 4 or 1 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RegDataU16
        {
            public UInt16 Data;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RegDataU32
        {
            public UInt32 Data;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RegU8
        {
            public byte Reg;
        }

        /// <summary>
        /// A 32-bit count of seconds; its largest value is about 136 years.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Seconds
        {
            public UInt32 TimeSeconds;
        }

        /// <summary>
        /// The 16-bit form tops out at 65535 seconds, about 18.2 hours, so longer spans need
        /// Seconds.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Seconds16Bit
        {
            public UInt16 TimeSeconds;
        }

        /// <summary>
        /// Zero is reserved as Invalid, so a zeroed key never selects one of the four screen
        /// entries.
        /// </summary>
        public enum SkuKeyEntries : UInt32
        {
            SkuKeyEntriesInvalid = 0x00,
            SkuKeyEntriesScreenType = 0x01,
            SkuKeyEntriesScreenSize = 0x02,
            SkuKeyEntriesScreenCellType = 0x03,
            SkuKeyEntriesScreenDynamicRange = 0x04,
        }

        /// <summary>
        /// Value 0x02 is not assigned, so sizes are not a dense range; Unknown is 0xFF, which
        /// leaves a zeroed byte reading as 13 inch.
        /// </summary>
        public enum SkuScreenSize : byte
        {
            SkuScreenSize13Inch = 0x00,
            SkuScreenSize15Inch = 0x01,
            SkuScreenSize14Pt4Inch = 0x03,
            SkuScreenSize13Pt8Inch = 0x04,
            SkuScreenSizeUnknown = 0xFF,
        }

        /// <summary>
        /// Shares state names with SystemPowerState but not numbers: G3 is 0x00 here and 0x05
        /// there, S0 is 0x06 here and 0x00 there, and DdReset and AllOn exist only here. Convert
        /// between the two by name, never by casting.
        /// </summary>
        public enum SocHsmPowerState : byte
        {
            SocHsmPowerStateG3 = 0x00,
            SocHsmPowerStateDd = 0x01,
            SocHsmPowerStateDdNoPsu = 0x02,
            SocHsmPowerStateDdPsu = 0x03,
            SocHsmPowerStateDdReset = 0x04,
            SocHsmPowerStateS5 = 0x05,
            SocHsmPowerStateS0 = 0x06,
            SocHsmPowerStateCs = 0x07,
            SocHsmPowerStateAllOn = 0x08,
        }

        /// <summary>
        /// Pack = 1 lays the 8 bytes out with no padding: version 0, category 1, target 2, source
        /// 3, instance 4, RequestId 5 and 6, command 7. These are the offsets Constants repeats
        /// from SshPayloadVersionOffset to SshCommandIdOffset, so reordering a field here means
        /// updating those constants too. Without packing, RequestId would be aligned to offset 6
        /// and the struct would grow to 10 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SshHeader
        {
            public ProtocolVersion ProtocolVersion; // from SurfaceCommonHeaders::ProtocolVersion
            public TargetCategory TargetCategory; // from SurfaceCommonHeaders::TargetCategory
            public DeviceId TargetId; // from SurfaceCommonHeaders::DeviceId
            public DeviceId SourceId; // from SurfaceCommonHeaders::DeviceId
            public byte InstanceId;
            /// <summary>
            /// Marshal writes this in the host's byte order; on a little-endian host the low byte
            /// lands at offset 5 and the high byte at 6, as SshRequestIdLsbOffset and
            /// SshRequestIdMsbOffset state.
            /// </summary>
            public UInt16 RequestId;
            public byte CommandId;
        }

        /// <summary>
        /// One byte holding PacketSeqNo in the low nibble and TotalPackets in the high nibble, each
        /// 0 to 15. Backing = 0x31 gives sequence 1 of 3 packets; setting either field to 17 stores
        /// 1, because the mask keeps only four bits.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public struct SshHidPacketBits
        {
            [FieldOffset(0)]
            public byte Backing;

            public byte PacketSeqNo
            {
                get { return BitField(Backing, 4, 0); }
                set { BitField(ref Backing, value, 4, 0); }
            }

            public byte TotalPackets
            {
                get { return BitField(Backing, 4, 4); }
                set { BitField(ref Backing, value, 4, 4); }
            }
        }

        /// <summary>
        /// Success is 0, so any non-zero status byte signals a problem; the named codes end at 6.
        /// </summary>
        public enum SshHidTransactionStatus : byte
        {
            SshHidTransactionStatusSuccess = 0,
            SshHidTransactionStatusBadCrc = 1,
            SshHidTransactionStatusInvalidReport = 2,
            SshHidTransactionStatusBadPacketSequence = 3,
            SshHidTransactionStatusBadReportSize = 4,
            SshHidTransactionStatusPayloadOverflow = 5,
            SshHidTransactionStatusUsbStackOverflow = 6
        }

        /// <summary>
        /// Four packed bytes: ReportId at 0, Bits at 1, Status at 2 and CmdDataSizeInHidReportBytes
        /// at 3. Bits takes one byte because its explicit layout holds only Backing at offset 0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SshOverHidHeader
        {
            public byte ReportId;
            public SshHidPacketBits Bits;
            public SshHidTransactionStatus Status;
            public byte CmdDataSizeInHidReportBytes;
        }

        /// <summary>
        /// Totals 4 + 8 + 52 = 64 bytes. The Ssh offsets in Constants count from the start of
        /// SshHeader, which begins at packet byte 4, so SshDataOffset 8 is packet byte 12.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SshOverHidPacket
        {
            public SshOverHidHeader HidPacketHeader;
            public SshHeader SshHeader;
            public PayloadArray Payload;

            /// <summary>
            /// Fifty-two separate byte fields give the struct a fixed, contiguous size of 52 bytes
            /// without an array field, matching MaxSshOverHidPacketPayloadSizeBytes.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct PayloadArray
            {
                public byte Val0;
                public byte Val1;
                public byte Val2;
                public byte Val3;
                public byte Val4;
                public byte Val5;
                public byte Val6;
                public byte Val7;
                public byte Val8;
                public byte Val9;
                public byte Val10;
                public byte Val11;
                public byte Val12;
                public byte Val13;
                public byte Val14;
                public byte Val15;
                public byte Val16;
                public byte Val17;
                public byte Val18;
                public byte Val19;
                public byte Val20;
                public byte Val21;
                public byte Val22;
                public byte Val23;
                public byte Val24;
                public byte Val25;
                public byte Val26;
                public byte Val27;
                public byte Val28;
                public byte Val29;
                public byte Val30;
                public byte Val31;
                public byte Val32;
                public byte Val33;
                public byte Val34;
                public byte Val35;
                public byte Val36;
                public byte Val37;
                public byte Val38;
                public byte Val39;
                public byte Val40;
                public byte Val41;
                public byte Val42;
                public byte Val43;
                public byte Val44;
                public byte Val45;
                public byte Val46;
                public byte Val47;
                public byte Val48;
                public byte Val49;
                public byte Val50;
                public byte Val51;

                /// <summary>
                /// Returns a fixed 52 rather than measuring the struct, so adding or removing a Val
                /// field requires changing this number and the matching constant.
                /// </summary>
                public UInt32 Length() { return 52; }
                /// <summary>
                /// The getter copies the struct into a new 52-byte array on every call, so editing
                /// the returned array does not change the struct; write changes back through the
                /// setter, which reads the first 52 bytes of the given array into all fields at
                /// once.
                /// </summary>
                public byte[] Payload
                {
                    get { return GetArrayFromStruct<PayloadArray,byte>(this); }
                    set { AssignArrayToStruct<PayloadArray, byte>(ref this, value); }
                }
            }
        }

        public static class Constants
        {
            public const byte ThermalNameSize = 18;
            /// <summary>
            /// Unknown is 0, meaning no bit set; every other flag is a single bit (bits 0 to 4,
            /// then 29, 30 and 31), so several can be combined in one UInt32 and must be tested
            /// with &amp;.
            /// </summary>
            public const UInt32 BootStatusFlagUnknown = 0x00000000;
            public const UInt32 BootStatusFlagBootPowerBad = 0x00000001;
            public const UInt32 BootStatusFlagBootThermalBad = 0x00000002;
            public const UInt32 BootStatusFlagCapsulePowerBad = 0x00000004;
            public const UInt32 BootStatusFlagCapsuleThermalBad = 0x00000008;
            public const UInt32 BootStatusFlagBootThrottled = 0x00000010;
            public const UInt32 BootStatusFlagExtS5Needed = 0x20000000;
            public const UInt32 BootStatusFlagExtNoS0 = 0x40000000;
            public const UInt32 BootStatusFlagNotSupported = 0x80000000;
            /// <summary>
            /// Clears bits 30 and 31 and keeps the rest: 0xA0000011 &amp; 0x3FFFFFFF gives
            /// 0x20000011, keeping ExtS5Needed, BootThrottled and BootPowerBad while dropping
            /// NotSupported; ExtNoS0 would be dropped the same way.
            /// </summary>
            public const UInt32 BootStatusFlagExternalUseMask = 0x3FFFFFFF;
            /// <summary>
            /// Each following offset is the previous one plus sizeof(byte), so all are compile-time
            /// constants and moving one field shifts every later offset; they count from the start
            /// of SshHeader, not from the start of the packet.
            /// </summary>
            public const byte SshPayloadVersionOffset = 0;    // payload version offset      (byte 0 of ssh_over_hid payload)
            public const byte SshTargetCategoryOffset = 0 + sizeof(byte); // target category offset       (byte 1 of ssh_over_hid payload)
            public const byte SshTargetIdOffset = SshTargetCategoryOffset + sizeof(byte); // target ID offset             (byte 2 of ssh_over_hid payload)
            public const byte SshSourceIdOffset = SshTargetIdOffset + sizeof(byte); // source ID offset             (byte 3 of ssh_over_hid payload)
            public const byte SshInstanceIdOffset = SshSourceIdOffset + sizeof(byte); // instance ID offset           (byte 4 of ssh_over_hid payload)
            public const byte SshRequestIdLsbOffset = SshInstanceIdOffset + sizeof(byte); // request ID (LSB) offset      (byte 5 of ssh_over_hid payload)
            public const byte SshRequestIdMsbOffset = SshRequestIdLsbOffset + sizeof(byte); // request ID (MSB) offset      (byte 6 of ssh_over_hid payload)
            public const byte SshCommandIdOffset = SshRequestIdMsbOffset + sizeof(byte); // command ID offset            (byte 7 of ssh_over_hid payload)
            /// <summary>
            /// Equals 8, the packed size of SshHeader, so command data begins right after the
            /// header.
            /// </summary>
            public const byte SshDataOffset = SshCommandIdOffset + sizeof(byte); // data offset                  (byte 8 of ssh_over_hid payload)
            public const byte MaxCustomerModeCommandId = 0x7F; // max command ID in customer mode (127)

            /// <summary>
            /// If this payload is split into 52-byte packet payloads, it needs 12 packets (600 / 52
            /// rounds up to 12), which fits the 4-bit TotalPackets field, whose maximum is 15.
            /// </summary>
            public const UInt32 MaxSshPayloadSizeBytes = 600;
            /// <summary>
            /// Must stay equal to PayloadArray.Length() and to the number of Val fields.
            /// </summary>
            public const UInt32 MaxSshOverHidPacketPayloadSizeBytes = 52;

            public const byte SshStatusSuccess = 0x00; // zero means success
            public const byte SshStatusFailure = 0x01; // any non-zero value means failure

            public const byte SourcingSkuOffset = 14;

            public const byte TdmInfoVariableStructureVersion = 4;
        }
        /// <summary>
        /// Takes the bits of value where mask is 1 and the bits of current where mask is 0. With
        /// current 0xAC, value 0x03 and mask 0x0F the result is 0x03 | 0xA0 = 0xA3.
        /// </summary>
        internal static byte MaskedBitField(byte current, byte value, byte mask)
        {
            return (byte)((value & mask) | (current & (~mask)));
        }

        /// <summary>
        /// Builds the mask ((1 &lt;&lt; size) - 1) &lt;&lt; offset and shifts value into place, so
        /// bits of value wider than size are masked off. Setting Milestone (size 4, offset 4) to 9
        /// on 0xA3 uses value 0x90 and mask 0xF0, giving 0x90 | 0x03 = 0x93.
        /// </summary>
        public static void BitField(ref byte current, byte value, byte size, byte offset)
        {
            current = MaskedBitField(current, (byte)(value << offset), (byte)(((1 << size) - 1) << offset));
        }

        /// <summary>
        /// Shifts the field down to bit 0 and keeps size bits: (0xA3 &gt;&gt; 4) &amp; 0x0F = 10,
        /// and with the default offset of 0, 0xA3 &amp; 0x03 = 3.
        /// </summary>
        public static byte BitField(byte val, byte size, byte offset = 0)
        {
            return (byte)((val >> offset) & ((1 << size) - 1));
        }

        /// <summary>
        /// The same masking scheme for 16-bit values; the mask arithmetic runs in int and is then
        /// cast to UInt16.
        /// </summary>
        internal static UInt16 MaskedBitField(UInt16 current, UInt16 value, UInt16 mask)
        {
            return (UInt16)((value & mask) | (current & (~mask)));
        }

        public static void BitField(ref UInt16 current, UInt16 value, byte size, byte offset)
        {
            current = MaskedBitField(current, (UInt16)(value << offset), (UInt16)(((1 << size) - 1) << offset));
        }

        public static UInt16 BitField(UInt16 val, byte size, byte offset = 0)
        {
            return (UInt16)((val >> offset) & ((1 << size) - 1));
        }

        /// <summary>
        /// The same scheme for 32-bit values, used by FirmwareVersion.
        /// </summary>
        internal static UInt32 MaskedBitField(UInt32 current, UInt32 value, UInt32 mask)
        {
            return ((value & mask) | (current & (~mask)));
        }

        /// <summary>
        /// For Major (size 8, offset 24) the mask is 0xFF &lt;&lt; 24 = 0xFF000000; the shift runs
        /// on int and the result is converted to UInt32.
        /// </summary>
        public static void BitField(ref UInt32 current, UInt32 value, byte size, byte offset)
        {
            current = MaskedBitField(current, (UInt32)(value << offset), (UInt32)(((1 << size) - 1) << offset));
        }

        public static UInt32 BitField(UInt32 val, byte size, byte offset = 0)
        {
            return (UInt32)((val >> offset) & ((1 << size) - 1));
        }

        /// <summary>
        /// Allocates one array element per byte of the struct's marshaled size and pins it so
        /// Marshal.StructureToPtr can write there; for PayloadArray that is 52 bytes. The finally
        /// block releases the pin even if marshaling throws, and the caller receives a new array
        /// each time.
        /// </summary>
        public static TArray[] GetArrayFromStruct<TStruct, TArray>(TStruct MyStruct) where TStruct : struct
        {
            TArray[] buffer = new TArray[Marshal.SizeOf(typeof(TStruct))];
            GCHandle pinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(MyStruct, pinned.AddrOfPinnedObject(), true);
                return buffer;
            }
            finally
            {
                pinned.Free();
            }
        }

        /// <summary>
        /// Pins the array and reads Marshal.SizeOf(TStruct) bytes from its start into a new struct
        /// value, replacing every field of MyStruct. Data is expected to hold at least that many
        /// bytes; bytes past that size are ignored.
        /// </summary>
        public static void AssignArrayToStruct<TStruct, TArray>(ref TStruct MyStruct, TArray[] Data) where TStruct : struct
        {
            GCHandle pinned = GCHandle.Alloc(Data, GCHandleType.Pinned);
            try
            {
                MyStruct = (TStruct)Marshal.PtrToStructure(pinned.AddrOfPinnedObject(), typeof(TStruct));
            }
            finally
            {
                pinned.Free();
            }
        }

        /// <summary>
        /// Splits one UInt32 into Build (bits 0 to 7), Minor (bits 8 to 23) and Major (bits 24 to
        /// 31). For FwVersion = 0x01020304: Build 0x04, Minor 0x0203, Major 0x01.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public struct FirmwareVersion
        {
            [FieldOffset(0)]
            public UInt32 FwVersion;

            public UInt32 Build
            {
                get { return BitField(FwVersion, 8, 0); }
                set { BitField(ref FwVersion, value, 8, 0); }
            }

            public UInt32 Minor
            {
                get { return BitField(FwVersion, 16, 8); }
                set { BitField(ref FwVersion, value, 16, 8); }
            }

            public UInt32 Major
            {
                get { return BitField(FwVersion, 8, 24); }
                set { BitField(ref FwVersion, value, 8, 24); }
            }
        }

        /// <summary>
        /// Each member is one bit (0 to 13), so a value read from hardware may combine several;
        /// test membership with &amp;, since without a Flags attribute ToString shows combinations
        /// as numbers.
        /// </summary>
        public enum AbsPowerResetSignals : UInt32
        {
            AbsPowerResetSignalsPltRstBuf = 1 << 0,
            AbsPowerResetSignalsApuReset = 1 << 1,
            AbsPowerResetSignalsSlpS3 = 1 << 2,
            AbsPowerResetSignalsSlpS4 = 1 << 3,
            AbsPowerResetSignalsSlpS3Drv = 1 << 4,
            AbsPowerResetSignalsSlpS4Drv = 1 << 5,
            AbsPowerResetSignalsVsusOn = 1 << 6,

            AbsPowerResetSignals5VsbOn = 1 << 7,

            AbsPowerResetSignalsApuSocEn = 1 << 8,
            AbsPowerResetSignalsSysPwrOk = 1 << 9,
            AbsPowerResetSignalsPchDpwrok = 1 << 10,
            AbsPowerResetSignalsSlpSus = 1 << 11,
            AbsPowerResetSignalsPmPchPwrok = 1 << 12,
            AbsPowerResetSignalsScvrPwrEn = 1 << 13,
        }

        /// <summary>
        /// Single-bit masks for bits 0 to 3, combined and tested the same way as
        /// AbsPowerResetSignals.
        /// </summary>
        public enum AbsPwrgdSignals : UInt32
        {
            AbsPwrgdSignalsSus5VsbPwrgd = 1 << 0,
            AbsPwrgdSignalsVrmPwrgd = 1 << 1,
            AbsPwrgdSignalsAllSysPwrgd = 1 << 2,
            AbsPwrgdSignalsVccAuxPg = 1 << 3,
        }

        /// <summary>
        /// Named bits start at bit 5; bits 0 to 4 have no name here, so test the named bits with
        /// &amp; rather than comparing the whole value.
        /// </summary>
        public enum BatteryProtectionStatus : UInt16
        {
            BatteryProtectionStatusMfgLeveling = (1 << 5),
            BatteryProtectionStatusProtection = (1 << 6),
            BatteryProtectionStatusStateDoNotCharge = (1 << 7),
            BatteryProtectionStatusStateDischarge = (1 << 8),
            BatteryProtectionStatusKiosk = (1 << 9),
            BatteryProtectionStatusPcc = (1 << 10),
            BatteryProtectionStatusUserChargeModeLimit = (1 << 11),
        }

        public enum BclDisengageCounter : uint
        {
            BclDisengageCounterDefault = 0,
        }

        /// <summary>
        /// Success is 0, so a zeroed status reads as success; the other codes run 1 to 3.
        /// </summary>
        public enum BclDisengageStatus : uint
        {
            BclDisengageStatusSuccess = 0,
            BclDisengageStatusCountdownInProgress = 1,
            BclDisengageStatusNotEngaged = 2,
            BclDisengageStatusFailure = 3,
        }

        /// <summary>
        /// Numbered in the reverse sense of SocHsmPowerState: S0 is 0x00 here and G3 is 0x05, so
        /// raw values from one enum cannot be cast to the other.
        /// </summary>
        public enum SystemPowerState : byte
        {
            SystemPowerStateS0 = 0x00,
            SystemPowerStateCs = 0x01,
            SystemPowerStateS5 = 0x02,
            SystemPowerStateDdPsu = 0x03,
            SystemPowerStateDdNoPsu = 0x04,
            SystemPowerStateG3 = 0x05,
        }

        /// <summary>
        /// Unknown is 0 and each reason is one bit, so several can be reported together. The top
        /// reason uses 1u &lt;&lt; 31 because 1 &lt;&lt; 31 is a negative int constant, which
        /// cannot be converted to a UInt32 enum member; bits 24 to 30 have no name.
        /// </summary>
        public enum SystemRestartReason : UInt32
        {
            SystemRestartReasonUnknown = 0x00000000,
            SystemRestartReasonPltrstAssert = (1 << 0),
            SystemRestartReasonSoftwareReset = (1 << 1),
            SystemRestartReasonCriticalWatchdog = (1 << 2),
            SystemRestartReasonCriticalIsr = (1 << 3),
            SystemRestartReasonCriticalHard = (1 << 4),
            SystemRestartReasonCriticalMemory = (1 << 5),
            SystemRestartReasonCriticalBus = (1 << 6),
            SystemRestartReasonCriticalUsage = (1 << 7),
            SystemRestartReasonCriticalNmi = (1 << 8),
            SystemRestartReasonHostTriggered = (1 << 9),
            SystemRestartReasonUnexpected = (1 << 10),
            SystemRestartReasonResetPin = (1 << 11),
            SystemRestartReasonThermal = (1 << 12),
            SystemRestartReasonManualWatchdog = (1 << 13),
            SystemRestartReasonLongPowerButton = (1 << 14),
            SystemRestartReasonBrownOut = (1 << 15),
            SystemRestartReasonLossOfClock = (1 << 16),
            SystemRestartReasonWakeup = (1 << 17),
            SystemRestartReasonEzPort = (1 << 18),
            SystemRestartReasonHostDebugger = (1 << 19),
            SystemRestartReasonCoreLockup = (1 << 20),
            SystemRestartReasonEnterStopModeError = (1 << 21),
            SystemRestartReasonJtag = (1 << 22),
            SystemRestartReasonCfuForceReset = (1 << 23),
            SystemRestartReasonPwrBtnReleased = (1u << 31),
        }

        /// <summary>
        /// Has no StructLayout attribute, so C#'s default sequential layout applies; with one
        /// UInt32 field it marshals as 4 bytes.
        /// </summary>
        public struct SystemBootStatusFlags
        {
            public UInt32 Flags;
        }

        /// <summary>
        /// Values 0x00 to 0x31 run without gaps, so TargetCategoryValidCount (0x32 = 50) counts
        /// every defined category including Invalid, and value &lt; ValidCount is a complete range
        /// check.
        /// </summary>
        public enum TargetCategory : byte
        {
            TargetCategoryInvalid = 0x00,
            TargetCategorySam = 0x01,
            TargetCategoryBattery = 0x02,
            TargetCategoryThermal = 0x03,
            TargetCategoryPower = 0x04,
            TargetCategoryFan = 0x05,
            TargetCategoryPowerMonitors = 0x06,
            TargetCategoryDebug = 0x07,
            TargetCategoryKeyboard = 0x08,
            TargetCategoryFwupdate = 0x09,
            TargetCategoryUnitTest = 0x0a,
            TargetCategoryAuth = 0x0b,
            TargetCategoryLogs = 0x0c,
            TargetCategorySurflink = 0x0d,
            TargetCategoryKip = 0x0e,
            TargetCategoryExtension = 0x0f,
            TargetCategoryBlade = 0x10,
            TargetCategoryBase = 0x11,
            TargetCategorySensor = 0x12,
            TargetCategorySecreq = 0x13,
            TargetCategoryMcu = 0x14,
            TargetCategoryHid = 0x15,
            TargetCategoryTouchpad = 0x16,
            TargetCategoryBacklight = 0x17,
            TargetCategoryTam = 0x18,
            TargetCategoryAccessoryHome = 0x19,
            TargetCategoryUnused = 0x1A,
            TargetCategoryUsbc = 0x1B,
            TargetCategoryPen = 0x1C,
            TargetCategoryVideo = 0x1D,
            TargetCategoryAudio = 0x1E,
            TargetCategorySmc = 0x1F,
            TargetCategoryKeypad = 0x20,
            TargetCategoryHostReg = 0x21,
            TargetCategorySpt = 0x22,
            TargetCategorySystem = 0x23,
            TargetCategoryAccSec = 0x24,
            TargetCategorySensorhub = 0x25,
            TargetCategoryPosture = 0x26,
            TargetCategoryFpr = 0x27,
            TargetCategoryCradleCharger = 0x28,
            TargetCategoryPowerLineCommunication = 0x29,
            TargetCategoryActiveNoiseControl = 0x2A,
            TargetCategoryLed = 0x2B,
            TargetCategoryDigitalSignalProcessor = 0x2C,
            TargetCategoryAuthCoProcessor = 0x2D,
            TargetCategoryProximity = 0x2E,
            TargetCategorySocTraceBuffer = 0x2F,
            TargetCategoryRadio = 0x30,
            TargetCategorySecureTerminal = 0x31,
            TargetCategoryValidCount = 0x32,
        }

        /// <summary>
        /// Pack = 1 makes the layout 15 bytes with no padding, which is what lets TconFwVersion sit
        /// at the unaligned offset 11 named in the byte comments. Each field from DisplaySize
        /// onward is meant to be read only when its bit in Flags is set.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TdmInfo
        {
            public byte StructVersion;
            public byte Size;
            public TdmInfoFlag Flags; // Byte 2-3
                                      // Byte4
            public SkuScreenSize DisplaySize; // 0:13Inch, 1:15 Inch, 3:14.4Inch, 4:13.8inch
            // Byte5
            public byte TdmBoardId; // PCB Assembly version number
            // Byte6
            public byte SourcingSku;
            // Byte7
            public byte BoardRev; // SoC Board Version number
            // Byte8
            public DeviceScreenType ScreenType; // 0-Unknown, 1-OLED, 2-LCD
            // Byte9
            public DeviceTouchScreenCellType ScreenCellType; // 0-In CELL, 1-OUT CELL, 2-Unknowm
            // Byte10
            public DeviceScreenDynamicRange ScreenDynamicRange; // 0-STD, 1-HIGH, 2-Unknowm
            // Byte 11:14
            public UInt32 TconFwVersion;
        }

        // Flags fields
        public enum TdmInfoFlag: ushort
        {
            /// <summary>
            /// One bit per TdmInfo field, in field order from DisplaySize (0x0001) to TconFwVersion
            /// (0x0080). Flags = 0x0015 marks DisplaySize, SourcingSku and ScreenType as valid and
            /// the other five as not.
            /// </summary>
            TdmInfoFlagDisplaySizeValidFlag = 0x0001,
            TdmInfoFlagTdmBoardIdValidFlag = 0x0002,
            TdmInfoFlagSourcingSkuValidFlag = 0x0004,
            TdmInfoFlagBoardRevValidFlag = 0x0008,

            TdmInfoFlagScreenTypeValidFlag = 0x0010,
            TdmInfoFlagScreenCellTypeValidFlag = 0x0020,
            TdmInfoFlagScreenDynamicRangeValidFlag = 0x0040,
            TdmInfoFlagTconFwVersionValidFlag = 0x0080,
        }

        /// <summary>
        /// Four bytes wide; values 0 to 3 with no unknown entry, so a zeroed field reads as
        /// LaptopClosed.
        /// </summary>
        public enum ZFoldPostureState : UInt32
        {
            ZFoldPostureStateLaptopClosed = 0x0,
            ZFoldPostureStateLaptopOpen = 0x1,
            ZFoldPostureStateStage = 0x2,
            ZFoldPostureStateCanvas = 0x3,
        }

    }
}
