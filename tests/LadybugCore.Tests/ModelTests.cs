/*
 * Covers the record model and its helpers without any networking. The tests cover protobuf round
 * trips of the whole Record hierarchy, change notification, running statistics, static name
 * lookups, the command-line and XML config parsers, the reflection helpers and the Guid
 * extensions. Each test builds its values directly, runs one operation and asserts exact results,
 * and several of these results are worked out by hand below. The Session filter map is static, so
 * the entries added here stay for the rest of the test process.
 */
using LadybugCore.Model;
using LadybugCore.Utilities;
using ProtoBuf;
using System.ComponentModel;
using Xunit;
using Record = LadybugCore.Model.Record;

namespace LadybugCore.Tests
{
    public class ModelTests
    {
        [Fact]
        public void EveryRecordTypeRoundTripsAsRecordInOneList()
        {
            Guid parent = Guid.NewGuid();
            // The list holds one of each record type, so deserializing it as List<Record> must
            // restore every concrete subtype from the base type. The index-based checks below
            // depend on this order.
            List<Record> records = new List<Record>
            {
                new DataItemMeta { UIName = "rsoc", ScaleFactor = 2 },
                new DataPoint { Val = 4.5, Log = "log", Timestamp = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc) },
                new DatasourceCommand { CmdId = DatasourceCommand.READ_CMD, Arguments = new List<string> { "a" } },
                new DatasourceConfig { PollPeriodms = 250, CollectionMode = DatasourceConfig.COLLECTION_MODE.SUBSCRIBE },
                new DataSourceDescriptor { Name = "source" },
                new GraphDescriptor { Name = "graph" },
                new LogFilter { Filter = "f" },
                new LogSettings { ScrollToEnd = true },
                new MathFunction { Type = MathFunctionType.MAX },
                new McuTargetStatus { Target = CommandDescriptor.McuTarget.SAM },
                new UiSettings { DarkTheme = true },
                new TrendlineMeta { Title = "t" },
                new RequestData { RequestId = RequestData.REQUEST_ID.REQUEST_DESCRIPTOR, ByteData = new byte[] { 1, 2 } },
                new Session { DebugCardName = "card", CrossBarValues = new List<(byte, byte)> { (1, 2) } },
                new SeverityArgumentsConfig { Name = "sev" },
                new CommandDescriptor { Name = "cmd" },
                new PenAndTouchConfig(),
                new MLModel { Name = "model", FileName = "a.onnx,b.onnx", PollRateMs = 10, OutputBehaviorEnabled = true },
            };
            // Each record gets its own Id and the shared parent, so the checks can compare order
            // by Id and the parent on every element.
            foreach (Record record in records)
            {
                record.Id = Guid.NewGuid();
                record.ParentId = parent;
            }

            MemoryStream stream = new MemoryStream();
            // Position is reset to 0 so that Deserialize reads the same stream from its start.
            Serializer.Serialize(stream, records);
            stream.Position = 0;
            List<Record> copy = Serializer.Deserialize<List<Record>>(stream);

            Assert.Equal(records.Select(r => r.GetType()), copy.Select(r => r.GetType()));
            Assert.Equal(records.Select(r => r.Id), copy.Select(r => r.Id));
            Assert.All(copy, r => Assert.Equal(parent, r.ParentId));
            Assert.Equal(4.5, ((DataPoint)copy[1]).Val);
            // DateTime equality ignores Kind, so this assertion checks only the ticks of the UTC
            // timestamp and not whether it comes back as UTC.
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), ((DataPoint)copy[1]).Timestamp);
            Assert.Equal(DatasourceConfig.COLLECTION_MODE.SUBSCRIBE, ((DatasourceConfig)copy[3]).CollectionMode);
            // Spot checks of the fields that are not plain scalars: the byte array, the tuple list
            // and the comma-joined file names.
            Assert.Equal(new byte[] { 1, 2 }, ((RequestData)copy[12]).ByteData);
            Assert.Equal((1, 2), ((Session)copy[13]).CrossBarValues.Single());
            Assert.Equal("a.onnx,b.onnx", ((MLModel)copy[17]).FileName);
        }

        [Fact]
        public void PropertyChangesNotifyOnlyWhenChangedOrForced()
        {
            DataSourceDescriptor descriptor = new DataSourceDescriptor();
            List<string> names = new List<string>();
            descriptor.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            descriptor.Name = "a";
            // Assigning the same value again raises nothing, so only one name is recorded.
            descriptor.Name = "a";
            Assert.Equal(new[] { "Name" }, names);

            GraphDescriptor graph = new GraphDescriptor();
            List<string> graphNames = new List<string>();
            graph.PropertyChanged += (s, e) => graphNames.Add(e.PropertyName);
            // AddNewData raises PropertyChanged with a null name. Under the INotifyPropertyChanged
            // convention, that means all properties may have changed.
            graph.AddNewData(Guid.NewGuid());
            Assert.Equal(new string[] { null }, graphNames);

            DatasourceConfig config = new DatasourceConfig();
            List<string> configNames = new List<string>();
            config.PropertyChanged += (s, e) => configNames.Add(e.PropertyName);
            // Setting CollectionMode also notifies the derived CollectionModeName, whose text for
            // POLL_AND_PUSH is "Polling".
            config.CollectionMode = DatasourceConfig.COLLECTION_MODE.POLL_AND_PUSH;
            Assert.Equal(new[] { "CollectionMode", "CollectionModeName" }, configNames);
            Assert.Equal("Polling", config.CollectionModeName);
        }

        [Fact]
        public void DataItemMetaStatsApplyScaleAndOffset()
        {
            // Samples are stored as value*ScaleFactor+Offset, so 1, 2, 3, 4 become 3, 5, 7, 9.
            // That gives average 6, min 3, and max and last value 9. The deviations -3, -1, 1, 3
            // square to a sum of 20, and the expected 20/3 shows the variance divides by Count-1.
            DataItemMeta meta = new DataItemMeta { ScaleFactor = 2, Offset = 1 };
            foreach (double sample in new[] { 1.0, 2.0, 3.0, 4.0 })
                meta.PushSample(sample);

            Assert.Equal(4, meta.Stats.Count);
            Assert.Equal(6, meta.Stats.Average, 6);
            Assert.Equal(3, meta.Stats.Min);
            Assert.Equal(9, meta.Stats.Max);
            Assert.Equal(9, meta.Stats.Val);
            Assert.Equal(20.0 / 3, meta.Stats.Variance, 6);

            // Reset clears the statistics but keeps the scaling: the next sample 5 becomes 5*2+1 =
            // 11 and is the new minimum.
            meta.Stats.Reset();
            Assert.Equal(0, meta.Stats.Count);
            Assert.Equal(0, meta.Stats.Variance);
            meta.PushSample(5);
            Assert.Equal(11, meta.Stats.Min);
        }

        [Fact]
        public void SessionFiltersAndRequestDataNames()
        {
            // Adding "UEFILOG" twice does not throw. FilterName maps each stored Guid back to its
            // name and returns an empty string for an unknown Guid.
            Session.SetFilterDebugModeMap("UEFILOG");
            Session.SetFilterDebugModeMap("UEFILOG");
            Session.SetFilterDebugModeMap("custom");
            Assert.Equal("UEFILOG", Session.FilterName(Session.DebugModeFilterMap["UEFILOG"]));
            Assert.Equal("custom", Session.FilterName(Session.DebugModeFilterMap["custom"]));
            Assert.Equal(string.Empty, Session.FilterName(Guid.NewGuid()));

            // DataIdName returns the name of a known data Id and an empty string for any other
            // Guid. IsLogData is true for PENTOUCH and false for SMON_SAM_BAT_RSOC.
            Assert.Equal("SMLS", RequestData.DataIdName(RequestData.SMLS));
            Assert.Equal(string.Empty, RequestData.DataIdName(Guid.NewGuid()));
            Assert.True(RequestData.IsLogData(RequestData.PENTOUCH));
            Assert.False(RequestData.IsLogData(RequestData.SMON_SAM_BAT_RSOC));
        }

        [Fact]
        public void ParseDsConfigAppliesValidOptionsOnly()
        {
            // Short flags with valid values all apply: storage code 2 gives LOCAL_AND_TCP,
            // collection code 0 gives POLL_AND_PUSH, and -csv takes no value.
            DatasourceConfig config = DatasourceConfigParser.ParseDsConfig(new[] { "-p", "500", "-s", "2", "-c", "0", "-f", "out", "-ip", "10.1.1.1", "-csv" });
            Assert.Equal(500, config.PollPeriodms);
            Assert.Equal(DatasourceConfig.STORAGE_MODE.LOCAL_AND_TCP, config.StorageMode);
            Assert.Equal(DatasourceConfig.COLLECTION_MODE.POLL_AND_PUSH, config.CollectionMode);
            Assert.Equal("out", config.OutputFile);
            Assert.Equal("10.1.1.1", config.ServerIP);
            Assert.True(config.TranslateToCsv);

            // None of these options is applied, so the defaults of 1000, LOCAL_FILE and PAUSED
            // remain.
            DatasourceConfig invalid = DatasourceConfigParser.ParseDsConfig(new[] { "-poll", "5", "-storage", "9", "-collection", "x" });
            Assert.Equal(1000, invalid.PollPeriodms);
            Assert.Equal(DatasourceConfig.STORAGE_MODE.LOCAL_FILE, invalid.StorageMode);
            Assert.Equal(DatasourceConfig.COLLECTION_MODE.PAUSED, invalid.CollectionMode);
        }

        [Fact]
        public void McuCommandConfigParserReadsDataItems()
        {
            // Reads the XML file copied into Data under the test output folder. The expectations
            // below follow that file's two items.
            List<CommandResponseConfig> items = XmlParsing.McuCommandConfigParser(Path.Combine(AppContext.BaseDirectory, "Data", "McuCommands.xml"));

            Assert.Equal(2, items.Count);
            Assert.Equal("Battery RSOC", items[0].Name);
            Assert.Equal(CommandResponseConfig.DataCategory.SCALAR, items[0].Category);
            Assert.Equal(RequestData.SMON_SAM_BAT_RSOC, items[0].DataGuid);
            Assert.Equal("bat rsoc", items[0].CommandName);
            Assert.Equal("ParseInt", items[0].ProcessingFunction);
            Assert.Equal(RequestData.SAM_UART, items[1].DataGuid);
            Assert.Equal("all", items[1].Parameters);
        }

        [Fact]
        public void ReflectionCopiesPropertiesAndFindsDerivedTypes()
        {
            DataSourceDescriptor source = new DataSourceDescriptor { Id = Guid.NewGuid(), Name = "copied", Deletable = true };
            DataSourceDescriptor destination = new DataSourceDescriptor();
            // CopyProperties copies Id, Name and Deletable here. A null source throws exactly
            // Exception, since Assert.Throws fails on a subtype.
            source.CopyProperties(destination);
            Assert.Equal(source.Id, destination.Id);
            Assert.Equal("copied", destination.Name);
            Assert.True(destination.Deletable);
            Assert.Throws<Exception>(() => Reflection.CopyProperties(null, destination));
            // a setter that is not public is copied too
            InternalName named = new InternalName();
            // The destination can be an unrelated type: the value goes to the property with the
            // same name.
            source.CopyProperties(named);
            Assert.Equal("copied", named.Name);

            // Searches Record's own assembly for subclasses. DataPoint and MLModel are among them,
            // and CommandResponseConfig is not.
            List<Type> derived = typeof(Record).FindDerivedTypes(typeof(Record).Assembly).ToList();
            Assert.Contains(typeof(DataPoint), derived);
            Assert.Contains(typeof(MLModel), derived);
            Assert.DoesNotContain(typeof(CommandResponseConfig), derived);
        }

        private class InternalName
        {
            public string Name { get; internal set; }
        }

        [Fact]
        public void MathFunctionInputNames()
        {
            MathFunction function = new MathFunction();
            // With no inputs the text is fixed. Otherwise each input is written as its index, a
            // colon and its UIName, followed by ", " even after the last one.
            Assert.Equal("NO INPUTS", function.InputNames);
            function.InputMetas = new List<DataItemMeta> { new DataItemMeta { UIName = "a" }, new DataItemMeta { UIName = "b" } };
            Assert.Equal("0: a, 1: b, ", function.InputNames);
        }

        [Fact]
        public void GuidExtIsDeterministicAndDistinct()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            // The extension and static forms give equal results, and XOR with the same Guid twice
            // restores the original. Instance gives 100 distinct Guids for indexes 0 to 99.
            Assert.Equal(a.Xor(b), GuidExt.Xor(a, b));
            Assert.Equal(a, a.Xor(b).Xor(b));
            Assert.Equal(a.Instance(3), GuidExt.Instance(a, 3));
            Assert.Equal(100, Enumerable.Range(0, 100).Select(i => a.Instance(i)).Distinct().Count());
        }
    }
}
