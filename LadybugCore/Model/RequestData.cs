/*
 * Defines the protobuf-net message types exchanged by LadybugCore: a data request, a debug
 * session, and a per-submodule severity setting. RequestData carries a request kind, a target Guid
 * and optional string or byte payloads, and supplies the shared table of Guid constants that
 * identify data sources, telemetry channels and commands. Session holds a static two-way map
 * between debug-mode strings and filter Guids. SetFilterDebugModeMap fills that map, and
 * FilterName reads it, so at least one mode must be registered before any name lookup. Every
 * settable property routes its writes through Record's SetProperty.
 */
using LadybugCore.Model;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace LadybugCore.Model
{
    /// <summary>
    /// Request message; ProtoMember tags 1 to 4 define its wire layout, so changing a tag number
    /// breaks reading of data serialized with the old tag.
    /// </summary>
    [ProtoContract]
    public class RequestData : Record
    {
        /// <summary>
        /// Each public static Guid here is matched by value in IsLogData and found by reflection in
        /// DataIdName, so renaming a field changes what DataIdName returns, and any new public
        /// static Guid field becomes visible to it automatically.
        /// </summary>
        public static readonly Guid ALL_DATA = new Guid("C2025666-EDD4-4B7D-A334-DB8C9ECB9A0F");
        //Debug source Kanagawa
        public static readonly Guid GPIO_PROCHOT = new Guid("84EA2289-1491-4272-BA3D-C0E0E81CA8F3");
        public static readonly Guid SAM_UART = new Guid("05C8BDDE-68A9-4161-A65D-D63735D478CC");
        public static readonly Guid PENTOUCH = new Guid("E15391F5-B643-4554-BE0A-BFECF3E5DB29");
        public static readonly Guid UEFI_UART = new Guid("888834D1-C036-4DC1-B774-EEECF48C9D15");
        public static readonly Guid LADYBUG = new Guid("B1AFE585-A67A-46BF-A97F-F809790106C4");
        /// <summary>
        /// Holds the same value as LADYBUG, so IsLogData also returns true for it, and DataIdName
        /// may report either name for this Guid.
        /// </summary>
        public static readonly Guid SDF_DEBUG = new Guid("B1AFE585-A67A-46BF-A97F-F809790106C4");
        public static readonly Guid DRIVER = new Guid("655D6EE1-6B04-4D5F-8712-648F0B9791D6");
        public static readonly Guid APP_LOG = new Guid("158827C4-AF4B-4B66-98AB-31934294F222");
        public static readonly Guid SMLS = new Guid("3F33CD15-20D0-4FAD-8378-AB1CD2431787");
        public static readonly Guid SAM_RAW_UART = new Guid("880FA9FB-E9E3-476C-B01E-B937F239345B");
        public static readonly Guid TELEMETRY_MARKER = new Guid("3F020A3F-95BA-400D-91BB-4A96FC8E621F");


        //InboxMetaDataId
        public static readonly Guid POWERBAR_PREFERENCE_META = new Guid("2E3C9C26-14AA-4054-B603-2D512C1A69A2");
        public static readonly Guid UISETTINGS_META = new Guid("773f95e5-3579-44d1-a48e-5d686d440da6");

        //Telemetry source Kanager            
        public static readonly Guid POWER_MONITOR = new Guid("D7ECA214-9AC9-4DFE-BEFD-BE5585333633");
        public static readonly Guid PERF_COUNTER_BASE = new Guid("5882724E-9079-4744-850F-7EF0C308ECC0");
        public static readonly Guid PERF_C1_TIME = new Guid("4C0F97B8-3E89-4E79-9AC5-6EC3DF87A611");
        public static readonly Guid PERF_C2_TIME = new Guid("CB64B8A4-6041-490F-A391-55E397193A56");
        public static readonly Guid PERF_C3_TIME = new Guid("12888878-776C-4138-8ED3-C8FADB15FE8D");
        public static readonly Guid PERF_IDLE_TIME = new Guid("2B05AB47-F2F1-471A-AEC0-1BB5256E5892");
        public static readonly Guid PERF_USER_TIME = new Guid("AB83F8AC-1E12-4F4E-B0AA-0A55EC15C352");
        public static readonly Guid PERF_PROC_UTILITY = new Guid("63940BE8-EE7B-4996-8501-B77791B73FCC");
        public static readonly Guid PERF_PROC_PARKING = new Guid("E46F7D55-98FD-451E-9CA3-8A6FC23E5690");
        public static readonly Guid PERF_PROC_FREQUENCY = new Guid("7347CB22-6928-48FC-8D0A-85CEA2C6F179");
        public static readonly Guid PERF_PROC_STATE_FLAGS = new Guid("104C5668-7BBB-44E5-B9E0-46FFF79042BC");
        public static readonly Guid PERF_PROC_LIMIT_FLAGS = new Guid("DC8621C7-979D-447B-B3F4-87F3DBD953AB");
        public static readonly Guid PERF_THERMAL_ZONE = new Guid("A3A2C08C-C0DD-4155-8F7B-3ED81C6CFB1C");
        public static readonly Guid SMF_SILICON_TELEMETRY_INPUT_TYPE = new Guid("0E300B58-6654-4CA9-82B3-17218A0B5AF5");
        public static readonly Guid SMF_FREQUENCY_LIMIT_CONTROL_TYPE = new Guid("349D0E39-53E2-449C-8067-D690B39E7459");
        public static readonly Guid SMF_POWER_LIMIT_CONTROL_TYPE = new Guid("0B7B5350-BB8C-4459-8D4A-A75C57073801");
        public static readonly Guid SMF_TEMPERATURE_SENSOR_TYPE = new Guid("2E8B14C2-26D6-4119-A62E-9D108C4DDC2A");
        public static readonly Guid SMF_BATTERY_POWER_DELIVERY_INPUT_TYPE = new Guid("28B7BD85-B4CD-49F1-B02B-F84E5AA09889");
        public static readonly Guid SMF_TIME_CONTROL_TYPE = new Guid("CF2F6076-EC8B-4D3D-AF61-CC76B118588A");
        public static readonly Guid SMF_TEMPERATURE_CONTROL_TYPE = new Guid("A79674B4-7147-436E-874D-B69F3F14C83A");
        public static readonly Guid SMF_PSTATE_CONTROL_TYPE = new Guid("1C92F949-6322-4B93-85AC-D57545F07696");
        public static readonly Guid SMF_POSTURE_INPUT_TYPE = new Guid("8060B17F-2FFB-4139-82E6-8B4C60F48419");
        public static readonly Guid SMF_ORIENTATION_INPUT_TYPE = new Guid("4AD37C10-56F2-445B-A37B-7E5D907DBE4F");
        public static readonly Guid SMF_SLIDER_STATE = new Guid("2DD6960F-7CB9-4BB8-82BF-97FA5D8BD767");
        public static readonly Guid SMF_LID_STATE = new Guid("5D0EE597-8C3D-4305-A812-05CDFAFB1C66");
        public static readonly Guid SMF_MIXED_REALITY_STATE = new Guid("D811CE22-DDD3-433C-B8A8-9E6C5C582F8E");
        public static readonly Guid SMF_WTMF_POWER_LIMIT_CONTROL_TYPE = new Guid("9BBB8910-0CC7-4C01-9FEB-DBFFF6574EFC");
        public static readonly Guid SMF_WTMF_TEMPERATURE_SENSOR_INPUT_TYPE = new Guid("DEF1AB69-2537-4018-A676-ED20162BCFDE");
        public static readonly Guid SMF_WTMF_SYSTEM_CONTROL_TYPE = new Guid("110DF2A4-5995-473C-92FD-3CAC40EE2E6C");
        /// <summary>
        /// Holds the same value as SMF_TIME_CONTROL_TYPE, so DataIdName can return either of the
        /// two names for this Guid.
        /// </summary>
        public static readonly Guid SMF_TIME_LIMIT_CONTROL_OUTPUT_TYPE = new Guid("CF2F6076-EC8B-4D3D-AF61-CC76B118588A");
        public static readonly Guid SMF_SOC_POWER_INPUT_TYPE = new Guid("1FB53D4C-5BDE-4B4A-B3C4-C23F7872DA1F");
        public static readonly Guid SMF_VIRTUAL_NODE_TYPE = new Guid("FB805E77-616E-4EA8-BAC1-6859A6C2D4B1");
        public static readonly Guid SMF_SOC_ENERGY_TYPE = new Guid("049E36F2-906D-47F2-ACA4-610552BFB1FA");
        public static readonly Guid SMF_FAN_CONTROL_TYPE = new Guid("B620798F-6FB0-42EF-B9B3-D2370402E089");
        public static readonly Guid SMF_GENERIC_TYPE = new Guid("87008365-EA3A-461C-B83D-6AC6E8DB2F8A");
        public static readonly Guid POWER_MANAGER_POWER_SUPPLY_STATUS = new Guid("fbf1aed7-165e-461e-beae-729f5db44a62");
        public static readonly Guid POWER_MANAGER_REMAINING_CHARGE_PERCENT = new Guid("03447805-7AEE-4B0D-B702-F9059324365D");
        public static readonly Guid EFFECTIVE_POWER_MODE = new Guid("5CDB798C-7AED-4C1E-AC23-A6EFD95B8880");
        public static readonly Guid POWER_BROADCAST_MONITOR_STATUS = new Guid("16CAC72D-F71C-47E0-A507-B04448A639DE");
        public static readonly Guid POWER_BROADCAST_ACDC_POWER_SOURCE_STATUS = new Guid("D6629A5E-F018-4388-8948-8AB339084D65");
        public static readonly Guid SMON_SAM_TEMP_1 = new Guid("831E0D76-A8EB-47CC-A71F-7AD33424E3BE");
        public static readonly Guid SMON_SAM_TEMP_2 = new Guid("D3815322-9307-4F09-B831-614438D7440D");
        public static readonly Guid SMON_SAM_TEMP_3 = new Guid("8E7FD3EA-FDE1-4A4D-BC67-6E1ECB9A1DA7");
        public static readonly Guid SMON_SAM_TEMP_4 = new Guid("5AA5E524-5B99-4F7E-AE51-091478D1C37E");
        public static readonly Guid SMON_SAM_TEMP_5 = new Guid("FD6D8A81-C528-488B-A674-E0F4FF06454B");
        public static readonly Guid SMON_SAM_TEMP_6 = new Guid("04F24F57-0C0F-4C8A-BAEA-D3D6B5E05702");
        public static readonly Guid SMON_SAM_TEMP_7 = new Guid("9E8DB726-D03C-4973-85FC-778DDB7C5B21");
        public static readonly Guid SMON_SAM_TEMP_8 = new Guid("0D3CE732-8D6D-4E9E-AD8C-5B1800623653");
        public static readonly Guid SMON_SAM_TEMP_9 = new Guid("A2E04C27-E2AC-4A23-ABBC-5A0C2CBC54BC");
        public static readonly Guid SMON_SAM_TEMP_10 = new Guid("CE0257D1-F8D5-4E73-A226-3DE19965FC87");
        public static readonly Guid SMON_SAM_TEMP_11 = new Guid("60A0E2AE-B507-4EE5-A010-9946D98AB06E");
        public static readonly Guid SMON_SAM_TEMP_12 = new Guid("AF350C25-D719-4954-92B5-11A223A3BF38");
        public static readonly Guid SMON_SAM_TEMP_PROFILE = new Guid("2ED214F3-29D1-4736-BA00-0FF1D1239131");
        public static readonly Guid SMON_SAM_PTS_1 = new Guid("73DDCF9F-A2E5-4A3B-87EC-57FB50C1CF83");
        public static readonly Guid SMON_SAM_PTS_2 = new Guid("42B7D69D-17F7-46C9-B874-9E530B472057");
        public static readonly Guid SMON_SAM_PTS_3 = new Guid("48FEFCCA-AFCA-4C52-9A99-F62059FD6877");
        public static readonly Guid SMON_SAM_PTS_4 = new Guid("0CBA9DFA-D83E-4ADB-8193-60394F5485DD");
        public static readonly Guid SMON_SAM_PTS_5 = new Guid("FBCA5369-0461-46AA-9C37-BBF3C3C0B6C1");
        public static readonly Guid SMON_SAM_PTS_6 = new Guid("1FEC7114-F9EB-4E8B-8185-192871B119E2");
        public static readonly Guid SMON_SAM_PTS_7 = new Guid("3D8CC369-F9F1-478C-95E1-D473621FD897");
        public static readonly Guid SMON_SAM_PTS_8 = new Guid("8376CB8D-E651-4482-9B62-FCF83CD13D75");
        public static readonly Guid SMON_SAM_PTS_9 = new Guid("B6DABE7F-7872-4D33-A9DD-05AF5E4F8606");
        public static readonly Guid SMON_SAM_PTS_10 = new Guid("D63AE513-B582-438F-8905-BAA5E0941104");
        public static readonly Guid SMON_SAM_FAN_1_RPM = new Guid("ca6a23bc-4544-479d-8e64-77bfa7c8b8f4");
        public static readonly Guid SMON_SAM_FAN_2_RPM = new Guid("4044D3BB-25FF-4E89-A371-5D27E0848653");
        public static readonly Guid SMON_SAM_FAN_3_RPM = new Guid("D4D6E95E-A066-4794-874A-BE4C1B7959D1");
        public static readonly Guid SMON_SAM_NUM_FANS = new Guid("988e8d43-6e19-4f7b-a53c-ffd9d2f6147e");
        public static readonly Guid SMON_SAM_PWM_CYCLE = new Guid("166c8c9f-19af-4bd3-a28b-d64539afe2a3");
        public static readonly Guid SMON_SAM_BAT_RSOC = new Guid("631b93f0-d2b2-499c-ad7a-36746ca0778d");
        public static readonly Guid SMON_SAM_BAT_BPM = new Guid("fb043d4b-5b69-4ee6-b135-9c650a5e7d08");
        public static readonly Guid SMON_SAM_BAT_CYCLE_COUNT = new Guid("9f8b4fae-ed05-4d0a-b2a9-47cb61c30b77");
        public static readonly Guid SMON_SAM_BAT_FCC = new Guid("076eff9e-ae98-4713-bc35-6dd01068a359");
        public static readonly Guid SMON_SAM_BAT_REMCAP = new Guid("191546d3-db7e-4735-a5dd-4ec348943ec7");
        public static readonly Guid SMON_SAM_BAT_VOLTAGE = new Guid("211e80b2-0b65-4289-ba96-122eb05a83e3");
        public static readonly Guid SMON_SAM_BAT_REQ_CURRENT = new Guid("e6bfb8ff-a317-491d-92cf-fdc4794878d8");
        public static readonly Guid SMON_SAM_BAT_STATUS = new Guid("db563baf-50a0-4974-93da-97fc24510c2c");
        public static readonly Guid SMON_SAM_BAT_CHARGE_STATUS = new Guid("1d82e12d-a492-498b-831d-34ad8c41f63f");
        public static readonly Guid SMON_SAM_BAT_GAUGE_STATUS = new Guid("814fe54d-c26d-4e96-af5a-bab2b95733d2");
        public static readonly Guid SMON_SAM_BAT_CHARGE_CURRENT = new Guid("6a60e57a-70db-4c07-8b1e-335279e75d8d");
        public static readonly Guid SMON_SAM_BAT_CHARGE_VOLTAGE = new Guid("284587bb-2673-41ab-b571-1c9d496155cf");
        public static readonly Guid SMON_SAM_BAT_PSU_CAP = new Guid("c2569e28-9282-491a-93f3-e13629d5ee2d");
        public static readonly Guid SMON_SAM_BAT_CURRENT = new Guid("bfeba412-2fc4-4761-b153-8429892f0f18");
        public static readonly Guid SMON_SAM_BAT_AVG_CURRENT = new Guid("5e32d206-5964-4186-b9b9-2afb5427f30f");
        public static readonly Guid SMON_SAM_BAT_TEMP = new Guid("96191ea0-602f-4750-89e7-5a391bd25047");
        public static readonly Guid SMON_SAM_BPM_ACCUM_TIME = new Guid("5933dfd1-d373-4360-9813-0502d325ae8f");

        //Side Deck Telmetry Source (implmentations of libdebug IHwDecode)
        public static readonly Guid AGM_CSV_SOURCE = new Guid("BEE7B93E-94BA-41CF-A2B7-C07CF5CEA776");
        public static readonly Guid AGM_TIMESTAMP = new Guid("dbdf0f15-5aaa-45a3-af04-ed9ed9cad31b");
        public static readonly Guid AGM_BASE_GUID = new Guid("5474aea8-9266-4945-8e86-e048a9710616");

        public static readonly Guid ETL_SOURCE = new Guid("E4D5F760-745B-46C5-88F2-1B0A0134A9F3");

        public static readonly Guid ETL_CORE_IDLE = new Guid("0bae7da7-74cd-4b79-ac4d-cfb491d2d81a");
        public static readonly Guid ETL_DSTATE = new Guid("8c932d1c-04a3-45ba-9063-117d3dbf9764");
        public static readonly Guid ETL_ACTUAL_PLATFORM_IDLE = new Guid("9aabe845-880c-49f9-922b-9a8fa2941b94");
        public static readonly Guid ETL_TARGET_PLATFORM_IDLE = new Guid("5d09e956-144c-4d25-9a80-198a96270b83");
        public static readonly Guid ETL_CORE_FREQ = new Guid("fa708221-b77e-4641-bcdf-77aed79e2c78");
        public static readonly Guid ETL_CS_ENTRY = new Guid("3c7ba0f8-d109-4d92-b9ee-463b7482c71f");
        public static readonly Guid ETL_CS_EXIT = new Guid("0f62a74c-dfa2-48da-9a83-ea34c5abf2e7");
        public static readonly Guid ETL_CS_EXIT_REASON = new Guid("af12a8db-c04e-4e20-b9d7-7b532bd44c18");
        public static readonly Guid ETL_CORE_PARKED = new Guid("ab836baf-55bd-49a4-8d1c-6eb7220f768a");
        public static readonly Guid ETL_CORE_QOS = new Guid("7f867e93-0077-4cfd-8d8c-f78d4def4547");
        public static readonly Guid ETL_CORE_THROTTLE = new Guid("2ea6d073-ffcd-4aeb-8848-09161d04d4c3");
        public static readonly Guid ETL_AC_DC = new Guid("c78ee081-4c3e-4eed-8bbe-3cf1a2a66f19");
        public static readonly Guid ETL_CORE_TARGET_C = new Guid("c4e0e88c-0bf2-40a0-8a12-f7176142328a");
        public static readonly Guid ETL_CORE_TARGET_FREQ = new Guid("10095e08-c739-4bab-90ac-06e37c18e1a6");

        //Commands
        public static readonly Guid SDF_PRODUCT_INFO = new Guid("B1C39102-D96C-47D1-AE9D-ECC519353D74");
        public static readonly Guid SDF_SAM_FW_VERSION = new Guid("09E90028-FEE8-4642-A735-8530A5BE3D2C");
        public static readonly Guid SDF_PSU_ATTACHED = new Guid("6A8C1B78-1AE7-4102-9E82-50E96F9AC2D5");
        public static readonly Guid SDF_POWER_STATE = new Guid("F3FD1E1A-555B-4ABC-9D01-A10F2D966504");
        public static readonly Guid SDF_BATTERY_LEVELS = new Guid("682DAF4D-6E9E-4DAD-B6B8-22C49EB13AA8");
        public static readonly Guid SDF_BATTERY_TEMP = new Guid("5A13CF55-E908-4973-B1FB-B55C0A6DDDDC");
        public static readonly Guid SDF_BATTERY_CURR = new Guid("7143C934-3A02-4346-BE6A-4E0BD2EA84F5");
        public static readonly Guid SDF_SAM_LOG_TRACE_TYPE = new Guid("F587F6D1-4A49-4882-AFEC-549DB609ABD8");
        public static readonly Guid SDF_THERMAL_TEMP_1 = new Guid("3AB5EDFB-0EFF-478F-9F23-9FB1638BE3CC");
        public static readonly Guid SDF_THERMAL_TEMP_2 = new Guid("1AF26BFB-4AD9-4194-B802-4D6D06E92802");
        public static readonly Guid SDF_BATTERY_VOLTAGE = new Guid("C7FCDC58-1F15-4C95-9995-666643D5EA9D");

        /// <summary>
        /// Members take the integer values 0, 1, 2 and so on in declaration order, and protobuf-net
        /// writes enums as those integers, so inserting or reordering members changes how existing
        /// serialized requests decode.
        /// </summary>
        public enum REQUEST_ID
        {
            REQUEST_INVALID,
            REQUEST_GET,                                  
            REQUEST_SUBSCRIBE,                            
            REQUEST_DESCRIPTOR,                           
            REQUEST_FILTER,                               
            REQUEST_PRODUCT_ID,                           
            REQUEST_OPEN_SESSION,                         
            REQUEST_CLOSE_SESSION,                        
            REQUEST_REOPEN_SESSION,
            REQUEST_TRANSLATE_LOG,
            REQUEST_TRANSLATE_BINARY_LOG,
            REQUEST_TRANSLATE_SAM_TRACE_LOG,
            REQUEST_TRANSLATE_SAM_HEALTH_LOG,
            REQUEST_TRANSLATE_SAM_BATTERY_LOG,
            REQUEST_TRANSLATE_SAM_CRITICAL_LOG,
            REQUEST_TRANSLATE_BINARY_FILE_LOG,
            REQUEST_GET_CROSSBAR_DATA,
            REQUEST_SET_CROSSBAR_DATA,
            REQUEST_FLASHING,
            REQUEST_GET_UNSIGNED_NONCE_BIN,
            REQUEST_FLASH_SIGNED_NONCE_BIN,
            REQUEST_GET_AND_TRANSLATE_SAM_LOGS,
            REQUEST_GET_AND_TRANSLATE_KIP_LOGS,
        }
        /// <summary>
        /// DefaultValue marks REQUEST_GET as the default of this member for protobuf-net, while the
        /// backing field starts at REQUEST_INVALID, the enum's zero value.
        /// </summary>
        [ProtoMember(1)][DefaultValue(REQUEST_ID.REQUEST_GET)]
        public REQUEST_ID RequestId { 
            set => SetProperty(ref requestId, value);
            get => requestId; 
        }
        /// <summary>
        /// Guid of the source, channel or command the request targets, normally one of the static
        /// constants above.
        /// </summary>
        [ProtoMember(2)]
        public Guid DataId { 
            set => SetProperty(ref dataId, value);
            get => dataId; 
        }
        /// <summary>
        /// Optional text payload; the class puts no limits on its contents.
        /// </summary>
        [ProtoMember(3)]
        public string StringData { 
            set => SetProperty(ref stringData, value);
            get => stringData; 
        }
        /// <summary>
        /// Optional binary payload, stored as the array reference passed in.
        /// </summary>
        [ProtoMember(4)]
        public byte[] ByteData { 
            set => SetProperty(ref byteData, value);
            get => byteData; 
        }
        /// <summary>
        /// Backing fields for the serialized properties; protobuf-net reaches them through the
        /// annotated properties, so assigning them directly skips SetProperty.
        /// </summary>
        private REQUEST_ID requestId;
        private Guid dataId;
        private string stringData;
        private byte[] byteData;
        /// <summary>
        /// Returns true for exactly six Guids: SAM_UART, UEFI_UART, LADYBUG, SMLS, PENTOUCH and
        /// DRIVER, plus SDF_DEBUG because it shares LADYBUG's value. Any other id, such as
        /// SAM_RAW_UART or APP_LOG, yields false.
        /// </summary>
        public static bool IsLogData(Guid id)
        {
            return (id == SAM_UART || id == UEFI_UART ||
                id == LADYBUG || id == SMLS || id == PENTOUCH || id == DRIVER);
        }

        /// <summary>
        /// Reverse lookup from a Guid to the name of the constant that holds it, for example
        /// DataIdName(PENTOUCH) returns "PENTOUCH". Only RequestData's own fields are searched, so
        /// a Session Guid such as Session.SAM, or any unknown Guid, returns string.Empty.
        /// </summary>
        public static string DataIdName(Guid id)
        {
            // GetFields() with no binding flags returns public fields only, static ones included,
            // so the private dataId field is never examined. When two fields share a value, the
            // name returned is the first one GetFields yields, and GetFields does not guarantee
            // declaration order.
            foreach (FieldInfo f in typeof(RequestData).GetFields().Where(f  => f.FieldType == typeof(Guid)))
            {
                // GetValue(null) is valid here because every public Guid field in this class is
                // static; the reflection scan runs again on every call.
                if ((Guid)f.GetValue(null) == id)
                {
                    return f.Name;
                }
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Debug-session message; tags 1 to 9 define its wire layout, and the static members below are
    /// shared by every instance and are not serialized.
    /// </summary>
    [ProtoContract]
    public class Session : Record
    {
        /// <summary>
        /// Fixed filter Guids that SetFilterDebugModeMap assigns to the known debug-mode strings.
        /// </summary>
        public static readonly Guid SAM = new Guid("F5B513E7-DA9D-4C57-BB5C-4925ED53D6F4");
        public static readonly Guid SAM_UEFI = new Guid("59E47CEC-27F3-4286-B9A4-BB689A628F50");
        public static readonly Guid SAM_POWERMONITOR = new Guid("0DBA03D8-512F-4700-8145-0935395089D6");
        public static readonly Guid SAM_FLASH = new Guid("C44859AD-2375-4958-AA42-F31D09BB9470");
        public static readonly Guid UEFI_FLASH = new Guid("294A4F23-365B-4A33-B831-3497F3C32614");
        /// <summary>
        /// Maps each registered debug-mode string, exactly as passed in, to its filter Guid. It
        /// uses the default case-sensitive string comparer, so "uefilog" and "UEFILOG" are separate
        /// keys.
        /// </summary>
        public static Dictionary<string, Guid> DebugModeFilterMap = new Dictionary<string, Guid>();
        /// <summary>
        /// Inverse of DebugModeFilterMap. It stays null until SetFilterDebugModeMap first adds an
        /// entry, and it is replaced by a fresh dictionary after each addition.
        /// </summary>
        public static Dictionary<Guid, string> FilterDebugModeMap;

        /// <summary>
        /// Registers one debug-mode string and rebuilds the inverse map. For example, "UefiLog" is
        /// stored with SAM_UEFI, after which FilterName(SAM_UEFI) returns "UefiLog". A null
        /// argument throws from ContainsKey before anything changes.
        /// </summary>
        public static void SetFilterDebugModeMap(string debugModuleType)
        {
            try
            {
                // Repeating an exact string is a no-op, so the mode keeps its first Guid; this
                // also matters for the random Guids handed out in the default branch.
                if (DebugModeFilterMap.ContainsKey(debugModuleType))
                {
                    return;
                }

                // The switch compares the upper-cased string, while the dictionary key keeps the
                // caller's original casing.
                switch (debugModuleType.ToUpper())
                {
                    case "DEFAULT":
                        DebugModeFilterMap.Add(debugModuleType, SAM);
                        break;
                    case "UEFILOG":
                        DebugModeFilterMap.Add(debugModuleType, SAM_UEFI);
                        break;
                    case "UEFIFLASH":
                        DebugModeFilterMap.Add(debugModuleType, UEFI_FLASH);
                        break;
                    case "SAMFLASH":
                        DebugModeFilterMap.Add(debugModuleType, SAM_FLASH);
                        break;
                    case "POWERMONITOR":
                        DebugModeFilterMap.Add(debugModuleType, SAM_POWERMONITOR);
                        break;
                    // An unrecognised mode gets a new random Guid, so its filter id differs on
                    // every process run and only has meaning within the current process.
                    default:
                        DebugModeFilterMap.Add(debugModuleType, Guid.NewGuid());
                        break;
                }
                // ToDictionary throws ArgumentException if two keys share a Guid. For example,
                // registering "uefilog" and then "UEFILOG" gives both keys SAM_UEFI, so the second
                // call throws here.
                FilterDebugModeMap = DebugModeFilterMap.ToDictionary(i => i.Value, i => i.Key);
            }
            catch
            {
                // The exception is rethrown unchanged. The entry added just before it stays in
                // DebugModeFilterMap, so a later call with the same string returns early, and
                // FilterDebugModeMap keeps its previous contents.
                throw;
            }
        }
       [ProtoMember(1)]
        public string DebugCardName { 
            set => SetProperty(ref debugCardName, value);
            get => debugCardName; 
        }
        [ProtoMember(2)]
        public string DebugCardSerialNumber { 
            set => SetProperty(ref debugCardSerialNumber, value);
            get => debugCardSerialNumber; 
        }
        /// <summary>
        /// Filter Guids offered by this session, initially an empty list; the setter stores the
        /// list reference it is given.
        /// </summary>
        [ProtoMember(3)]
        public List<Guid> AvailableFilters {
            set => SetProperty(ref availableFilters, value);
            get => availableFilters;
        }
        /// <summary>
        /// Filter currently selected for this session, comparable with the Guids held in
        /// DebugModeFilterMap.
        /// </summary>
        [ProtoMember(4)]
        public Guid ActiveFilter { 
            set => SetProperty(ref activeFilter, value);
            get => activeFilter; 
        }
        [ProtoMember(5)]
        public string ProductId { 
            set => SetProperty(ref productId, value);
            get => productId; 
        }
        [ProtoMember(6)]
        public List<string> ProductList {
            set => SetProperty(ref productList, value);
            get => productList;
        }
        [ProtoMember(7)]
        public bool Connected {
            set => SetProperty(ref connected, value);
            get => connected;
        }
        /// <summary>
        /// List of byte pairs; the class gives no meaning to either element.
        /// </summary>
        [ProtoMember(8)]
        public List<(byte, byte)> CrossBarValues 
        {
            set => SetProperty(ref _CrossBarValues, value);
            get => _CrossBarValues;
        }
        /// <summary>
        /// Starts as string.Empty rather than null.
        /// </summary>
        [ProtoMember(9)]
        public string SessionErrorMsg
        {
            set => SetProperty(ref sessionErrorMsg, value);
            get => sessionErrorMsg;
        }

        /// <summary>
        /// These backing fields are public, so code that writes them directly bypasses SetProperty;
        /// the three collections start empty instead of null.
        /// </summary>
        public List<Guid> availableFilters = new List<Guid>();
        public List<string> productList = new List<string>();
        public List<(byte, byte)> _CrossBarValues = new List<(byte, byte)>();
        public string debugCardName;
        public string debugCardSerialNumber;
        public Guid activeFilter;
        public string productId;
        public bool connected;
        public string sessionErrorMsg = string.Empty;
        /// <summary>
        /// Returns the mode string registered for a filter Guid, or string.Empty if none was
        /// registered. FilterDebugModeMap is null until SetFilterDebugModeMap has run, so calling
        /// this earlier throws NullReferenceException.
        /// </summary>
        public static string FilterName(Guid id)
        {
            if(FilterDebugModeMap.ContainsKey(id))
            {
                return FilterDebugModeMap[id];
            }
            return string.Empty;
        }

        /// <summary>
        /// Joins the card name and serial number with a single space; a null part becomes an empty
        /// string, so two nulls produce " ".
        /// </summary>
        public override string ToString()
        {
            return $"{DebugCardName} {DebugCardSerialNumber}";
        }
    }

    /// <summary>
    /// Serializable severity setting for one submodule; here the ProtoMember tags sit on the
    /// private fields rather than on the properties.
    /// </summary>
    [ProtoContract]
    public class SeverityArgumentsConfig : Record
    {
        /// <summary>
        /// protobuf-net reads and writes this field directly, so deserialization sets it without
        /// going through SetProperty.
        /// </summary>
        [ProtoMember(1)]
        private uint subModuleId;

        /// <summary>
        /// Starts as string.Empty, so Name is non-null until it is explicitly assigned null.
        /// </summary>
        [ProtoMember(2)]
        private string name = string.Empty;

        /// <summary>
        /// Raw unsigned severity value; this class applies no range check to it.
        /// </summary>
        [ProtoMember(3)]
        private uint severityLevel;

        /// <summary>
        /// Unannotated wrappers over the serialized fields, so only writes made through these
        /// properties go through SetProperty.
        /// </summary>
        public uint SubModuleId { set => SetProperty(ref subModuleId, value); get => subModuleId; }
        public string Name { set => SetProperty(ref name, value); get => name; }
        public uint SeverityLevel { set => SetProperty(ref severityLevel, value); get => severityLevel; }
    };
}
