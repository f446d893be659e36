using ProtoBuf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace LadybugCore.Model
{
    /// <summary>
    /// Defines meta information about a dataitem.
    /// </summary>
    [ProtoContract]
    public class DataItemMeta : Record
    {
        /// <summary>
        /// Scale factor to apply to the incomming data. 
        /// </summary>
        private double scale_factor = 1;
        private bool enabled = true;

        /// <summary>
        /// Each meta owns its own stats instance. Stats has no ProtoMember, so statistics start
        /// empty after deserialization.
        /// </summary>
        DataPointStats stats = new DataPointStats();

        public DataItemMeta()
        { }
        /// <summary>
        /// protobuf-net writes enums by numeric value, so reordering or inserting members changes
        /// what stored data means. New members go at the end.
        /// </summary>
        public enum DATA_TYPE
        {
            DATA_TYPE_SCALAR,
            DATA_TYPE_LOG, 
            DATA_TYPE_NONE
        }

        /// <summary>
        /// Like DATA_TYPE, this enum is stored by number, so members must keep their order.
        /// </summary>
        public enum TREND_STYLE
        {
            TREND_RAW,
            TREND_BOOLEAN,
            TREND_DOT,
            TREND_DIGITAL
        }


        /// <summary>
        /// The GUID to identify data in the netstream.
        /// </summary>
        private Guid dataGuid;
        /// <summary>
        /// The ID to use in the UI for the data, should be unique amongst all channnels..
        /// </summary>
        private string uiName;
        /// <summary>
        /// The styling to apply to the data from the netstream.
        /// </summary>
        private TREND_STYLE trendStyle;
        /// <summary>
        /// The measurement unit being measured in by this data. 
        /// </summary>
        private string uiUnit;
        /// <summary>
        /// The type of data, used to determine if it is a string or a scalar. 
        /// </summary>
        private DATA_TYPE dataType;
        /// <summary>
        /// Value to offset the incoming data by, for instance raw data would be in Celcius for thermal datapoints, but they 
        /// could apply a fixed Kelvin -> Fahrenheight or Celcius offset to display certain quantities to particular people. 
        /// </summary>
        private double offset;

        /// <summary>
        /// The trigger type for the command
        /// </summary>
        private TRIGGER_TYPE triggerType;

        /// <summary>
        /// The value to trigger the datapoint at.
        /// </summary>
        private double triggerValue;

        /// <summary>
        /// Color to use for the datapoints UI element
        /// </summary>
        private uint color;


        /// <summary>
        /// The parameter(s) to execute the command with.
        /// </summary>
        private string[] parameters;

        /// <summary>
        /// The command line to execute.
        /// </summary>
        private string cmdname;

        /// <summary>
        /// The CTR instance the data is being read from
        /// </summary>
        private byte instanceId;

        /// <summary>
        /// Long descriptive text describing the item.
        /// </summary>
        private string description;

        /// <summary>
        /// Low threshold for graph alarming
        /// </summary>
        private double lowAlarm;

        /// <summary>
        /// High threshold for graph alarming
        /// </summary>
        private double highAlarm;

        /// <summary>
        /// This field and isAdded have no ProtoMember, so they are not persisted and come back at
        /// their defaults after deserialization.
        /// </summary>
        private string dataSourceName;

        private bool isAdded;

        /// <summary>
        /// The ProtoMember numbers are the wire identity of each property. Renumbering or reusing
        /// one breaks reading previously stored data.
        /// </summary>
        [ProtoMember(1)]
        public Guid DataGuid
        {
            get { return dataGuid; }
            set { SetProperty(ref dataGuid, value, nameof(DataGuid)); }
        }

        /// <summary>
        /// This function returns the DataID used to send/receive data on the ethernet link
        /// corresponding to the DataGuid being used for tracking the DataItemMeta in the application.
        /// </summary>
        public String DataGuidName
        {
            // This falls back to UIName whenever RequestData.DataIdName returns an empty string
            // for the guid. The lookup runs twice when it succeeds.
            get => RequestData.DataIdName(DataGuid) != String.Empty ? RequestData.DataIdName(DataGuid) : UIName;
        }

        [ProtoMember(2)]
        public string UIName
        {
            get { return uiName; }
            set { SetProperty(ref uiName, value, nameof(UIName)); }
        }

        [ProtoMember(3)]
        public TREND_STYLE TrendStyle
        {
            get { return trendStyle; }
            set { SetProperty(ref trendStyle, value, nameof(TrendStyle)); }
        }

        [ProtoMember(4)]
        public string UIUnit
        {
            get { return uiUnit; }
            set { SetProperty(ref uiUnit, value, nameof(UIUnit)); }
        }

        [ProtoMember(5)]
        public uint Color
        {
            get { return color; }
            set { SetProperty(ref color, value, nameof(Color)); }
        }


        [ProtoMember(6)]
        public double ScaleFactor
        {
            get { return scale_factor; }
            set { SetProperty(ref scale_factor, value, nameof(ScaleFactor)); }
        }

        /// <summary>
        /// protobuf-net omits a value equal to DefaultValue when writing and leaves the field at
        /// its initial value when reading. The attribute and the field initializer must therefore
        /// agree (both true here).
        /// </summary>
        [ProtoMember(7), DefaultValue(true)]
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                SetProperty(ref enabled, value, nameof(Enabled));
            }
        }

        [ProtoMember(8)]
        public DATA_TYPE DataType
        {
            get { return dataType; }
            set { SetProperty(ref dataType, value, nameof(DataType)); }
        }

        [ProtoMember(9)]
        public double Offset
        {
            get { return offset; }
            set { SetProperty(ref offset, value, nameof(Offset)); }
        }

        /// <summary>
        /// Because of the DefaultValue behavior, a TRIGGER_NONE value is never written, and on read
        /// the field keeps whatever it held at construction.
        /// </summary>
        [ProtoMember(10), DefaultValue(TRIGGER_TYPE.TRIGGER_NONE)]
        public TRIGGER_TYPE TriggerType
        {
            get { return triggerType; }
            set { SetProperty(ref triggerType, value, nameof(TriggerType)); }
        }

        [ProtoMember(11)]
        public double TriggerValue
        {
            get { return triggerValue; }
            set { SetProperty(ref triggerValue, value, nameof(TriggerValue)); }
        }

        [ProtoMember(12)]
        public string[] Parameters
        {
            get { return parameters; }
            set { SetProperty(ref parameters, value, nameof(Parameters)); }
        }

        [ProtoMember(13)]
        public string Cmdname
        {
            get { return cmdname; }
            set { SetProperty(ref cmdname, value, nameof(Cmdname)); }
        }

        [ProtoMember(14)]
        public byte InstanceId
        {
            get { return instanceId; }
            set { SetProperty(ref instanceId, value, nameof(InstanceId)); }
        }

        [ProtoMember(15)]
        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value, nameof(Description)); }
        }

        [ProtoMember(16)]
        public double LowAlarm
        {
            get { return lowAlarm; }
            set { SetProperty(ref lowAlarm, value, nameof(LowAlarm)); }
        }

        [ProtoMember(17)]
        public double HighAlarm
        {
            get { return highAlarm; }
            set { SetProperty(ref highAlarm, value, nameof(HighAlarm)); }
        }

        public string DataSourceName
        {
            get { return dataSourceName; }
            set { SetProperty(ref dataSourceName, value, nameof(DataSourceName)); }
        }

        public bool IsAdded
        {
            get { return isAdded; }
            set { SetProperty(ref isAdded, value, nameof(IsAdded)); }
        }

        /// <summary>
        /// The statistics for this data item, type <see cref="DataPointStats"/>.
        /// </summary>
        public DataPointStats Stats { get => stats; set { SetProperty(ref stats, value); } }

        /// <summary>
        /// Helper function for pushing a sample to the statistics engine. Applies the scale factor and offsets. 
        /// </summary>
        /// <param name="sample"></param>
        public void PushSample(double sample)
        {
            // The scale is applied before the offset. For sample 20, ScaleFactor 1.8 and Offset
            // 32, the value pushed is 20 * 1.8 + 32 = 68.
            Stats.Push((sample * scale_factor) + offset);
        }
    }

    /// <summary>
    /// Contains a data point and timestamp.
    /// </summary>
    [ProtoContract]
    public class DataPoint : Record
    {
        /// <summary>
        /// The value of the data point. 
        /// </summary>
        double val;
        /// <summary>
        /// The log value of the data point. 
        /// </summary>
        string log;

        /// <summary>
        /// The timestamp of the data point.
        /// </summary>
        DateTime timestamp;

        double x;

        [ProtoMember(1)]
        public double Val { get => val; set => SetProperty(ref val, value); }

        [ProtoMember(2)]
        public string Log { get => log; set => SetProperty(ref log, value); }

        [ProtoMember(3)]
        public DateTime Timestamp { get => timestamp; set => SetProperty(ref timestamp, value); }

        [ProtoMember(4)]
        public double X { get => x; set => SetProperty(ref x, value); }
    }

    /// <summary>
    /// Contains running statistics for a <see cref="DataItemMeta"/>.
    /// </summary>
    public class DataPointStats : Record
    {
        /// <summary>
        /// The <see cref="DataItemMeta.DataGuid"/> for the <see cref="DataItemMeta"/> this <see cref="DataPointStats"/> 
        /// is associated with.
        /// </summary>
        Guid data_id;

        double val, min, max;
        int count;

        // For calculating mean and variance
        double newS, oldS, newM, oldM;

        public Guid DataId { get => data_id; set => SetProperty(ref data_id, value); }
        public double Val { get => val; set => SetProperty(ref val, value); }
        /// <summary>
        /// Average is the running mean kept by Push and has no setter of its own.
        /// </summary>
        public double Average { get => newM; }
        public double Min { get => min; set => SetProperty(ref min, value); }
        public double Max { get => max; set => SetProperty(ref max, value); }
        public int Count { get => count; set => SetProperty(ref count, value); }
        /// <summary>
        /// These are the running state used by Push. Setting one without the others leaves the mean
        /// and variance inconsistent, so Reset sets all of them together.
        /// </summary>
        public double NewS { get => newS; set => SetProperty(ref newS, value); }
        public double OldS { get => oldS; set => SetProperty(ref oldS, value); }
        public double NewM { get => newM; set => SetProperty(ref newM, value); }
        public double OldM { get => oldM; set => SetProperty(ref oldM, value); }

        public double Variance
        {
            // This is the sample variance (dividing by n - 1), and it reads 0 for zero or one
            // sample instead of dividing by zero.
            get => count > 1 ? newS / (count - 1) : 0;
        }

        public double Stddev
        {
            get => Math.Sqrt(Variance);
        }

        /// <summary>
        /// Count goes up before the branch, so a count of 1 means this is the first sample. That
        /// sample seeds the mean, min and max directly, and Variance stays 0 until a second sample
        /// arrives.
        /// </summary>
        public void Push(double sample)
        {
            count++;
            val = sample;
            if (count == 1)
            {
                oldM = sample;
                newM = sample;
                min = sample;
                max = sample;

                oldS = 0;
                return;
            }

            // Welford's method
            newM = oldM + ((sample - oldM) / count);
            // Welford's update must read oldM (the mean before this sample) and newM (the mean
            // after it), so newM has to be computed first. For samples 2 then 4: count 2, newM = 2
            // + (4 - 2) / 2 = 3, newS = 0 + (4 - 2) * (4 - 3) = 2, and Variance = 2 / 1 = 2.
            newS = oldS + ((sample - oldM) * (sample - newM));

            oldM = newM;
            oldS = newS;

            if (sample < min)
                min = sample;
            if (sample > max)
                max = sample;
        }

        /// <summary>
        /// Push writes the backing fields directly and raises no change events, so callers must
        /// call this afterwards for bound views to update. Variance, Average and Stddev have no
        /// setters, so they are only announced here.
        /// </summary>
        public void NotifyUI()
        {
            OnPropertyChanged(nameof(Min));
            OnPropertyChanged(nameof(Max));
            OnPropertyChanged(nameof(Val));
            OnPropertyChanged(nameof(Count));
            OnPropertyChanged(nameof(Variance));
            OnPropertyChanged(nameof(Average));
            OnPropertyChanged(nameof(Stddev));
        }

        /// <summary>
        /// Going through the setters raises a change for each stored value, and the computed ones
        /// are raised by hand below. Count = 0 makes the next Push take the seeding branch.
        /// </summary>
        public void Reset()
        {
            Val = 0;
            Min = 0;
            Max = 0;
            Count = 0;
            OldM = 0;
            NewM = 0;
            OldS = 0;
            NewS = 0;
            OnPropertyChanged(nameof(Variance));
            OnPropertyChanged(nameof(Average));
            OnPropertyChanged(nameof(Stddev));
        }
    }

    /// <summary>
    /// Serves as the wrapper for sending commands to a <see cref="DataSourceDescriptor"/> via the application layer.
    /// </summary>
    [ProtoContract]
    public class DatasourceCommand : Record
    {
        /// <summary>
        /// These ids identify commands across the application layer and are compared by value.
        /// Changing one breaks both sides agreeing on the command.
        /// </summary>
        public static readonly Guid EXPORT_CMD = new Guid("4A25E7B9-6CDB-4ED8-840B-2502EBBDA338");
        public static readonly Guid FLASH_CMD = new Guid("4015E093-45BC-4CB1-8DC1-30399110FA9E");
        public static readonly Guid READ_CMD = new Guid("C45C03AF-139B-48DB-9074-6A1CBC302492");
        public static readonly Guid POLL_SET_CMD = new Guid("B13D9E13-AB7B-4117-AFD0-D28B870ACBF7");

        public static readonly Guid TRANSLATE_LOG_CMD = new Guid("84331C32-9660-4D4D-A0E1-78056B8AFA2E");

        public static readonly Guid CFU_UNLOCK_CMD = new Guid("FB15E1A4-44E0-49A4-8746-9A0EEF40F7D1");

        public static readonly Guid BTN_CMD = new Guid("63B481E0-FA1D-4B88-95D1-18BA80C66B90");

        List<string> arguments;
        Guid cmdId;

        [ProtoMember(1)]
        public List<string> Arguments { get => arguments; set => SetProperty(ref arguments, value); }

        [ProtoMember(2)]
        public Guid CmdId { get => cmdId; set => SetProperty(ref cmdId, value); }
    }

    /// <summary>
    /// Configuration options for how to collect and handle data. 
    /// </summary>
    [ProtoContract]
    public class DatasourceConfig : Record
    {
        /// <summary>
        /// This fixed id identifies the datasource configuration and must keep its value.
        /// </summary>
        public static readonly Guid DS_CONFIG_ID = new Guid("44F04E1B-018A-47E6-8C57-5A1FC6E1AC14");



        /// <summary>
        /// Every COLLECTION_MODE value needs an entry here. Otherwise CollectionModeName throws
        /// KeyNotFoundException for the missing mode.
        /// </summary>
        public static Dictionary<COLLECTION_MODE, string> CollectionModeMap { get; } = new Dictionary<COLLECTION_MODE, string>()
        {
            { COLLECTION_MODE.POLL_AND_PUSH, "Polling" },
            { COLLECTION_MODE.SUBSCRIBE, "Subscribed" },
            { COLLECTION_MODE.PAUSED, "Paused" }
        };

        /// <summary>
        /// This enum is stored by number (tag 2 of DatasourceConfig), so members must keep their
        /// order.
        /// </summary>
        public enum COLLECTION_MODE
        {
            /// <summary>
            /// Datasource is active.
            /// </summary>
            POLL_AND_PUSH,
            /// <summary>
            /// Data source is shunted to work with Performance Analyzer instead of Trends.
            /// </summary>
            SUBSCRIBE,
            /// <summary>
            /// Datasource is no longer being polled, nor is it streaming data over TCP/Java GUI Binary Protocol. 
            /// </summary>
            PAUSED,
        }

        /// <summary>
        /// This enum is stored by number (tag 3), so members must keep their order.
        /// </summary>
        public enum STORAGE_MODE
        {
            /// <summary>
            /// Data is sent via Transmission Control Protocol (TCP)
            /// </summary>
            TCP_IP,
            /// <summary>
            /// Data is stored in a local file.
            /// </summary>
            LOCAL_FILE,
            /// <summary>
            /// Data is stored in a local file and sent via TCP.
            /// </summary>
            LOCAL_AND_TCP, 
        }

        /// <summary>
        /// Ip Address of the datasource.
        /// </summary>
        string serverip = "127.0.0.1";

        /// <summary>
        /// Data acquisition method.
        /// </summary>
        public COLLECTION_MODE collectionMode = COLLECTION_MODE.PAUSED;

        /// <summary>
        /// How to handle data.
        /// </summary>
        STORAGE_MODE storageMode = STORAGE_MODE.LOCAL_FILE;

        /// <summary>
        /// If past second, when to poll at.
        /// </summary>
        int pollPeriodms = 1000;

        /// <summary>
        /// The selected datapoints to subscribe or poll based on <see cref="collectionMode"/>.
        /// </summary>
        List<Guid> subscriptions = new List<Guid>();

        /// <summary>
        /// Output log file.  
        /// </summary>
        string outputfile = DateTime.Now.ToString("MM_dd_yy_hh_mm", CultureInfo.InvariantCulture) + "_log.db";

        /// <summary>
        /// Whether the log should be translated to CSV. 
        /// </summary>
        bool translateToCsv = false;

        /// <summary>
        /// The mode for the console to set upon connect. 
        /// </summary>
        Guid startupMode = Session.SAM;

        /// <summary>
        /// Duration, in seconds, to run the log collection. Default to Max Int for no because unsigned breaks proto binding and break-backwards copatibility
        /// </summary>
        int collectionDurationSeconds = Int32.MaxValue;

        public string CollectionModeName
        {
            get => CollectionModeMap[collectionMode];
        }


        [ProtoMember(1)] public string ServerIP { get => serverip; set => SetProperty(ref serverip, value); }
        [ProtoMember(2), DefaultValue(COLLECTION_MODE.PAUSED)]
        public COLLECTION_MODE CollectionMode
        {
            // CollectionModeName is derived from collectionMode, so the setter also signals that
            // name. Writing the public field directly skips both notifications.
            get => collectionMode;
            set
            {
                SetProperty(ref collectionMode, value);
                SilentOnPropertyChanged(nameof(CollectionModeName));
            }
        }

        [ProtoMember(3), DefaultValue(STORAGE_MODE.LOCAL_FILE)] public STORAGE_MODE StorageMode { get => storageMode; set => SetProperty(ref storageMode, value); }

        [ProtoMember(4)] public int PollPeriodms { get => pollPeriodms; set => SetProperty(ref pollPeriodms, value); }
        /// <summary>
        /// The subscriptions list is pre-created, so protobuf-net fills this empty list when
        /// reading.
        /// </summary>
        [ProtoMember(5)] public List<Guid> Subscriptions { get => subscriptions; set => SetProperty(ref subscriptions, value); }
        [ProtoMember(6)] public string OutputFile { get => outputfile; set => SetProperty(ref outputfile, value); }  

        [ProtoMember(7)] public bool TranslateToCsv { get => translateToCsv; set => SetProperty(ref translateToCsv, value); }
        [ProtoMember(8)] public Guid StartupMode { get => startupMode; set => SetProperty(ref startupMode, value); }
        [ProtoMember(9)] public int CollectionDurationSeconds { get => collectionDurationSeconds; set => SetProperty(ref collectionDurationSeconds, value); }
    }

    /// <summary>
    /// Details of known data sources, such as names and applications that might run automatically alongside 
    /// certain data sources. 
    /// </summary>
    [ProtoContract]
    public class DataSourceDescriptor : Record
    {
        // Known datasources
        public static readonly Guid SMARTSLIDER_TYPE_ID    = new Guid("473D74DD-D272-43AE-A755-C996EA82AD9B");
        /// <summary>
        /// The known data source ids are compared by value, so they must stay fixed.
        /// </summary>
        public static readonly Guid PCC_TYPE_ID            = new Guid("49C545D4-6FE5-4440-953E-2623BB29473E");
        public static readonly Guid NI_DAQ_SOURCE_ID       = new Guid("9478691D-926B-49A3-86B8-F8700ACD1EF4");
        public static readonly Guid PERFCOUNTER_DATASOURCE_ID = new Guid("AE7F7753-BD90-43CA-A08C-4A0B968C8F9C");
        public static readonly Guid SDF_SOURCE_ID = new Guid("16762177-fe4c-4668-9f44-77e35549fb3e");
        public static readonly Guid SIMULATED_SOURCE_ID = new Guid("2122786C-1023-4C9B-9EF3-6C3147532676");
        public static readonly Guid SMONITOR_SOURCE_ID = new Guid("FE8285B3-7026-4B10-B3FB-F7CCF1DD8DD1");
        public static readonly Guid SPT_SOURCE_ID          = new Guid("5C15C462-DFF8-4FA8-9378-CBF846C69BC7");
        public static readonly Guid PT_SOURCE_ID           = new Guid("9DF4568C-39A3-41DC-A7F3-7978EA4236D7");

        /// <summary>
        /// Name starts as an empty string, not null, so bindings never see null on a new
        /// descriptor.
        /// </summary>
        private string name = string.Empty;

        private bool deletable;

        private bool active;

        [ProtoMember(2)]
        public string Name { get => name; set => SetProperty(ref name, value); }

        [ProtoMember(3)]
        public bool Deletable { get => deletable; set => SetProperty(ref deletable, value); }

        /// <summary>
        /// Active has no ProtoMember, so it is runtime state only and resets after deserialization.
        /// </summary>
        public bool Active { get => active; set => SetProperty(ref active, value); }
    }


    /// <summary>
    /// Contains the data shared between all graphs which describes UI content, but goes with the 
    /// application and not exclusively the UI.
    /// 
    /// Right now its just a list off <see cref="DataItemMeta"/> but settings, styles, and colors can go here.
    /// </summary>
    [ProtoContract]
    public class GraphDescriptor : Record
    {
        /// <summary>
        /// The list starts empty and non-null, so AddNewData and deserialization have a list to add
        /// to.
        /// </summary>
        List<Guid> dataItemIds = new List<Guid>();

        /// <summary>
        /// The selected Data to display in the graph. 
        /// </summary>
        [ProtoMember(1)] public List<Guid> DataItemIds { get => dataItemIds; set => SetProperty(ref dataItemIds, value); }

        /// <summary>
        /// Simple descriptor GUID identifying a graph type. 
        /// </summary>
        Guid graphType;
        [ProtoMember(2)] public Guid GraphType { get => graphType; set => SetProperty(ref graphType, value); }

        /// <summary>
        /// Descriptive name of the graph. 
        /// </summary>
        string name;
        [ProtoMember(3)] public string Name { get => name; set => SetProperty(ref name, value); }

        /// <summary>
        /// Clutter removal feature that merges all Y axis on a graph into one axis, just to avoid cluttering the UI
        /// if there are multiple Y axis overlapping and the end user doesn't need the scaling. 
        /// </summary>
        bool useMergedYAxis;
        [ProtoMember(4)] public bool UseMergedYAxis { get => useMergedYAxis; set => SetProperty(ref useMergedYAxis, value); }

        bool useRawXAxis;
        [ProtoMember(5)] public bool UseRawXAxis { get => useRawXAxis; set => SetProperty(ref useRawXAxis, value); }

        /// <summary>
        /// Shim to add and notify data.
        /// </summary>
        /// <param name="id"></param>
        public void AddNewData(Guid id)
        {
            // List.Add raises no property change on its own. The same list reference is passed
            // back through SetProperty so listeners learn of the new id.
            DataItemIds.Add(id);
            SetProperty(ref dataItemIds, DataItemIds, null, true);

        }
    }

    /// <summary>
    /// Manages UI colors for log filters.
    /// </summary>
    [ProtoContract]
    public class LogFilter : Record
    {
        /// <summary>
        /// In a multi-variable declaration the initializer applies only to the last name. Only
        /// description starts as ""; filter, highlight and name start as null.
        /// </summary>
        string filter, highlight, name, description = "";

        List<CommandDescriptor.McuTarget> targets;
        uint deprecated_color;
        bool active;

        string filterColor = "Transparent";

        [ProtoMember(1)] public string Filter { get => filter; set => SetProperty(ref filter, value); }
        [ProtoMember(2)] public string Highlight { get => highlight; set => SetProperty(ref highlight, value); }
        [ProtoMember(3)] public string Name { get => name; set => SetProperty(ref name, value); }
        [ProtoMember(4)] public string Description { get => description; set => SetProperty(ref description, value); }
        [ProtoMember(5)] public List<CommandDescriptor.McuTarget> Targets { get => targets; set => SetProperty(ref targets, value); }
        /// <summary>
        /// This member stays private but keeps tag 6, so stored data that carries the field still
        /// reads back. Giving tag 6 to another member would misread that data.
        /// </summary>
        [ProtoMember(6)] uint Deprecated_Color { get => deprecated_color; set => SetProperty(ref deprecated_color, value); }
        [ProtoMember(7)] public bool Active { get => active; set => SetProperty(ref active, value); }
        [ProtoMember(8)] public string FilterColor { get => filterColor; set => SetProperty(ref filterColor, value); }

    }

    /// <summary>
    /// Explcit settings for logs. 
    /// </summary>
    [ProtoContract]
    public class LogSettings : Record
    {
        bool scrollToEnd;
        [ProtoMember(1)] public bool ScrollToEnd { get => scrollToEnd; set => SetProperty(ref scrollToEnd, value); }
    }

    /// <summary>
    /// Defines a math function used to connect multiple data sets using operations. 
    /// </summary>
    [ProtoContract]
    public class MathFunction : Record
    {
        MathFunctionType type = MathFunctionType.AVERAGE;
        List<Guid> inputs = new List<Guid>();
        Guid output = Guid.Empty;
        double sampleRateHz = 1;
        int numBins = 10;

        /// <summary>
        /// Meta and InputMetas have no ProtoMember, so they are rebuilt at runtime rather than
        /// stored. Writing the public fields bypasses change notification.
        /// </summary>
        public DataItemMeta meta = null;

        public string inputNames;

        public List<DataItemMeta> inputMetas = new List<DataItemMeta>();

        [ProtoMember(1), DefaultValue(MathFunctionType.AVERAGE)]
        public MathFunctionType Type { get => type; set => SetProperty(ref type, value); }

        [ProtoMember(2)] public List<Guid> Inputs { get => inputs; set => SetProperty(ref inputs, value); }
        [ProtoMember(3)] public Guid Output { get => output; set => SetProperty(ref output, value); }
        /// <summary>
        /// The DefaultValue attributes on these two members must stay equal to the initializers (1
        /// and 10) for omitted values to read back correctly.
        /// </summary>
        [ProtoMember(4), DefaultValue(1)] public double SampleRateHz { get => sampleRateHz; set => SetProperty(ref sampleRateHz, value); }
        [ProtoMember(5), DefaultValue(10)] public int NumBins { get => numBins; set => SetProperty(ref numBins, value); }
        public DataItemMeta Meta { get => meta; set => SetProperty(ref meta, value); }
        public List<DataItemMeta> InputMetas { get => inputMetas; set => SetProperty(ref inputMetas, value); }
        /// <summary>
        /// The text is rebuilt on every read, for example "0: Temp, 1: Fan, " with a trailing
        /// separator. It reads "NO INPUTS" when the list is empty. Changes to the list raise
        /// nothing, which is why TriggerInputNameUpdate exists.
        /// </summary>
        public string InputNames
        {
            get
            {
                string retVal = "";
                if (inputMetas.Any())
                {
                    var index = 0;
                    foreach (var item in inputMetas)
                    {
                        retVal += index + ": " + item.UIName + ", ";
                        index++;
                    }
                }
                else
                {
                    retVal = "NO INPUTS";
                }

                return retVal;
            }
        }

        public void TriggerInputNameUpdate()
        {
            // InputNames depends on the contents of inputMetas, which raise no change of their
            // own, so the notification is raised directly.
            OnPropertyChanged(nameof(InputNames)); //wouldn't trigger a change until the list property in Engine was set so we just update it directly
        }
    }

    /// <summary>
    /// Abstracts details of the MCU state from the SAM and provides bindable properties for the entire application
    /// to leverage.
    /// </summary>
    [ProtoContract]
    public class McuTargetStatus : Record
    {
        CommandDescriptor.McuTarget target;
        string export = string.Empty;

        string fwVersion = string.Empty;
        string runtimeMode = string.Empty;

        double flashProgress = 0.0f;
        string flashStatus = string.Empty;
        bool flashFinished = false;
        bool isSkipNVRAM = false;
        bool isME = false;
        bool isVerify = false;
        bool skipFuseCheck = true;
        bool flashErrored = false;
        bool flashErroredPopup = false;
        bool skipSensorConfig = false;

        [ProtoMember(1), DefaultValue(CommandDescriptor.McuTarget.UEFI)] public CommandDescriptor.McuTarget Target { get => target; set => SetProperty(ref target, value); }
        [ProtoMember(2)] public string Export { get => export; set => SetProperty(ref export, value); }
        [ProtoMember(3)] public string FwVersion { get => fwVersion; set => SetProperty(ref fwVersion, value); }
        [ProtoMember(4)] public string RuntimeMode { get => runtimeMode; set => SetProperty(ref runtimeMode, value); }
        [ProtoMember(5)] public double FlashProgress { get => flashProgress; set => SetProperty(ref flashProgress, value); }
        [ProtoMember(6)] public string FlashStatus { get => flashStatus; set => SetProperty(ref flashStatus, value); }
        [ProtoMember(7)] public bool FlashFinished { get => flashFinished; set => SetProperty(ref flashFinished, value); }
        [ProtoMember(8)] public bool IsSkipNVRAM { get => isSkipNVRAM; set => SetProperty(ref isSkipNVRAM, value); }
        [ProtoMember(9)] public bool IsME { get => isME; set => SetProperty(ref isME, value); }
        [ProtoMember(10)] public bool IsVerify { get => isVerify; set => SetProperty(ref isVerify, value); }
        [ProtoMember(11)] public bool FlashErrored { get => flashErrored; set => SetProperty(ref flashErrored, value); }
        [ProtoMember(12)] public bool SkipFuseCheck { get => skipFuseCheck; set => SetProperty(ref skipFuseCheck, value); }

        [ProtoMember(13)] public bool FlashErroredPopup { get => flashErroredPopup; set => SetProperty(ref flashErroredPopup, value); }
        [ProtoMember(14)] public bool SkipSensorConfig { get => skipSensorConfig; set => SetProperty(ref skipSensorConfig, value); }


        /// <summary>
        /// These capability flags are computed from target on each read. The Target setter raises a
        /// change only for Target, not for these.
        /// </summary>
        public bool SupportsSkipNVRAM { get { return target == CommandDescriptor.McuTarget.UEFI; } }

        public bool SupportsME { get { return target == CommandDescriptor.McuTarget.UEFI; } }
        public bool SupportsVerify { get { return target == CommandDescriptor.McuTarget.UEFI; } }

        /// <summary>
        /// Enum.GetName returns null when target holds a value that no McuTarget member defines.
        /// </summary>
        public string TargetUI { get => Enum.GetName(typeof(CommandDescriptor.McuTarget), target); }

        public bool SupportsExports { get { return target == CommandDescriptor.McuTarget.SAM; } }

        public bool SupportsReadFW { get { return target == CommandDescriptor.McuTarget.UEFI; } }

        public bool SupportsSkipFuseCheck { get { return target == CommandDescriptor.McuTarget.UEFI; } }
    }
}
