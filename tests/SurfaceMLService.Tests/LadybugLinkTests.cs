/*
 * End-to-end tests between the service and the Ladybug tool side. A Ladybug object holds a
 * DataServer and a RemoteDatasourceManager writing into three DataStores, and a ServiceHost is
 * started against the server's port. One test waits until the service's descriptors, metas, data
 * points and traces appear in those stores. The other sends commands and a config back through the
 * manager and checks their effect in SMLS log points or in the source's own config object. Every
 * cross-process effect is polled with Wait.Until, because it arrives asynchronously.
 */
using DataSourceLib.DataSources;
using LadybugCore.Model;
using LadybugCore.Services;
using LadybugCore.Tests;
using LadybugCore.Utilities;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using Xunit;

namespace SurfaceMLService.Tests
{
    public class LadybugLinkTests
    {
        /// <summary>
        /// CmdId values sent in CommandsAndConfigsReachTheirSource; the log lines checked there
        /// name pccDebugTest and PredictiveHibernateDebugTest.
        /// </summary>
        private static readonly Guid PCC_DEBUG_TEST_CMD = new Guid("85D53CBA-18C2-49E9-995A-3FE76C916D23");
        private static readonly Guid PREDICTIVE_HIBERNATE_DEBUG_TEST_CMD = new Guid("0AE8CF81-BCBA-4EA4-ADD5-2E85718EDD8F");

        /// <summary>
        /// The Ladybug side: a DataServer on a free loopback port with a RemoteDatasourceManager and its stores.
        /// </summary>
        private sealed class Ladybug : IDisposable
        {
            /// <summary>
            /// Meta, Descriptors and Data are passed to the manager in that order, and the tests
            /// read them directly.
            /// </summary>
            public readonly DataStore Meta = new DataStore(), Descriptors = new DataStore(), Data = new DataStore();
            /// <summary>
            /// Built with 0; its Port property is what each test passes on to ServiceHost.
            /// </summary>
            public readonly DataServer Server = new DataServer(0);
            public readonly RemoteDatasourceManager Manager;

            public Ladybug()
            {
                Manager = new RemoteDatasourceManager(Server, Meta, Descriptors, Data);
            }

            /// <summary>
            /// Only the manager is disposed here; the server and the stores are not touched.
            /// </summary>
            public void Dispose() => Manager.Dispose();
        }

        /// <summary>
        /// True once any point under RequestData.SMLS has a Log that starts with "SMLS: " and
        /// contains the text. Cast throws if a record under that id is not a DataPoint.
        /// </summary>
        private static bool LogArrived(Ladybug ladybug, string text) =>
            ladybug.Data.Read(RequestData.SMLS).Cast<DataPoint>().Any(p => p.Log.StartsWith("SMLS: ") && p.Log.Contains(text));

        [Fact]
        public void DescriptorsDataAndLogsReachTheLadybugTool()
        {
            using Ladybug ladybug = new Ladybug();
            using SourceListener listener = new SourceListener("SurfaceMachineLearningService");
            using ServiceHost service = new ServiceHost(ladybugPort: ladybug.Server.Port);

            // descriptors, configs, command descriptors and metas of each source land in the tool's stores
            Assert.True(Wait.Until(() => ladybug.Descriptors.Where(r => r is CommandDescriptor).Count() == 2));
            // The source descriptor lands in Meta under the PCC type id.
            Assert.True(Wait.Until(() => ladybug.Meta.Read(DataSourceDescriptor.PCC_TYPE_ID).Any(r => r is DataSourceDescriptor)));
            // These three checks run without waiting, so they expect the config and metas to be
            // present once the descriptor is.
            Assert.Contains(ladybug.Meta.Where(r => r is DatasourceConfig), r => r.ParentId == DataSourceDescriptor.PCC_TYPE_ID);
            Assert.Contains(ladybug.Meta.Where(r => r is DataItemMeta), r => r.Id == RequestData.POWER_BROADCAST_ACDC_POWER_SOURCE_STATUS);
            Assert.Contains(ladybug.Meta.Where(r => r is DataItemMeta), r => r.ParentId == DataSourceDescriptor.PCC_TYPE_ID);

            // the data the sources publish
            SurfaceMLService.Utilities.Win32API.SendPowerSettingChange(SurfaceMLService.Utilities.Win32API.GUID_GLOBAL_USER_PRESENCE, 1);
            // Waits for a point of value 1, the value just sent for global user presence.
            Assert.True(Wait.Until(() => ladybug.Data.Read(DataSourceLib.WindowsEventDataSource.POWER_BROADCAST_GLOBAL_USER_PRESENCE).Cast<DataPoint>().Any(p => p.Val == 1)));
            // Reaches the private pccDataSource and then its modelEvaluator by reflection to force
            // an evaluation, so a predictions-sent point appears without waiting for the
            // evaluator's own schedule.
            ServiceHost.Field<Pcc.PccModelEvaluator>(ServiceHost.Field<PccDataSource>(service.Worker, "pccDataSource"), "modelEvaluator").TriggerImmediateModelEvaluation();
            Assert.True(Wait.Until(() => ladybug.Data.Read(Pcc.PccDataManager.PCC_FW_PREDICTIONS_SENT_GUID).Any()));

            // the service's traces, as SMLS log points and as events of its EventSource
            Trace.WriteLine("link test trace");
            // A plain Trace.WriteLine must come back as an SMLS log point.
            Assert.True(Wait.Until(() => LogArrived(ladybug, "link test trace")));
            Assert.Contains(listener.Events, e => e.EventName == "Startup");
            // The EventSource writes the trace message as the first payload item of its TraceLog
            // event.
            Assert.Contains(listener.Events, e => e.EventName == "TraceLog" && (string)e.Payload[0] == "link test trace");
        }

        [Fact]
        public void CommandsAndConfigsReachTheirSource()
        {
            using Ladybug ladybug = new Ladybug();
            using ServiceHost service = new ServiceHost(ladybugPort: ladybug.Server.Port);
            // Both command descriptors must be in before any command goes out, so the tool knows
            // the service's sources.
            Assert.True(Wait.Until(() => ladybug.Descriptors.Where(r => r is CommandDescriptor).Count() == 2));

            // ParentId routes the command to the PCC source; the argument is echoed in a log line
            // checked below.
            ladybug.Manager.SendCommand(new DatasourceCommand { ParentId = DataSourceDescriptor.PCC_TYPE_ID, CmdId = PCC_DEBUG_TEST_CMD, Arguments = new List<string> { "pcc argument" } });
            // The expected log text is matched character for character, spelling included.
            Assert.True(Wait.Until(() => LogArrived(ladybug, "Recieved Command: pccDebugTest")));
            Assert.True(Wait.Until(() => LogArrived(ladybug, "Arguments[0]:pcc argument")));

            PredictiveHibernateDataSource predictiveHibernate = ServiceHost.Field<PredictiveHibernateDataSource>(service.Worker, "predictiveHibernateDataSource");
            // The predictive hibernate source's id is taken from the running instance through
            // SourceId rather than from a constant.
            ladybug.Manager.SendCommand(new DatasourceCommand { ParentId = predictiveHibernate.SourceId, CmdId = PREDICTIVE_HIBERNATE_DEBUG_TEST_CMD, Arguments = new List<string> { "ph" } });
            Assert.True(Wait.Until(() => LogArrived(ladybug, "Recieved Command: PredictiveHibernateDebugTest")));

            Guid unknown = Guid.NewGuid();
            ladybug.Manager.SendCommand(new DatasourceCommand { ParentId = DataSourceDescriptor.PCC_TYPE_ID, CmdId = unknown, Arguments = new List<string>() });
            // A fresh random CmdId must produce an error log naming that id in Guid's default
            // hyphenated form.
            Assert.True(Wait.Until(() => LogArrived(ladybug, "ERROR: received command unkown (" + unknown + ")")));

            // The dsConfig object is read before SendConfig, and the wait watches that same
            // instance. The test therefore passes only if the new values are written into it
            // rather than into a replacement.
            DatasourceConfig config = ServiceHost.Field<DatasourceConfig>(ServiceHost.Field<PccDataSource>(service.Worker, "pccDataSource"), "dsConfig");
            ladybug.Manager.SendConfig(new DatasourceConfig { ParentId = DataSourceDescriptor.PCC_TYPE_ID, PollPeriodms = 60000, CollectionDurationSeconds = int.MaxValue, CollectionMode = DatasourceConfig.COLLECTION_MODE.SUBSCRIBE });
            Assert.True(Wait.Until(() => config.PollPeriodms == 60000));
            // CollectionMode is checked without waiting, once PollPeriodms has changed.
            Assert.Equal(DatasourceConfig.COLLECTION_MODE.SUBSCRIBE, config.CollectionMode);
        }
    }
}
