/*
 * A DataSource subclass for tests whose polls and commands can be counted. Each QueryData call
 * raises Polls and returns one DataPoint on CHANNEL carrying the new count. HandleCommand appends
 * each command to Commands under a lock. StoreConfig writes a config record, keyed from the source
 * id, into the meta store.
 */
using LadybugCore.Interfaces;
using LadybugCore.Model;
using LadybugCore.Services;
using LadybugCore.Utilities;
using Record = LadybugCore.Model.Record;

namespace LadybugCore.Tests
{
    /// <summary>
    /// A caller's data source: each poll gives one point of its channel.
    /// </summary>
    public class TestSource : DataSource
    {
        public static readonly Guid CHANNEL = new Guid("0B1C7F0E-3F5A-4C57-9F0B-6E8B0F3A7D11");
        /// <summary>
        /// Raised on every poll and used as the point's value, so the first poll yields 1.
        /// </summary>
        public int Polls;
        /// <summary>
        /// Filled under a lock on the list itself; readers should take the same lock.
        /// </summary>
        public readonly List<DatasourceCommand> Commands = new List<DatasourceCommand>();

        public TestSource(Guid id, IStore store, IStore metaStore, DataClient client = null, bool autoStart = false)
            : base("Test", id, store, metaStore, new DataStore(), client, autoStart)
        {
        }

        /// <summary>
        /// Exposes the base class's dsConfig so tests can check values applied to the running
        /// source.
        /// </summary>
        public DatasourceConfig Config => dsConfig;

        /// <summary>
        /// A config for a source, stored before the source reads it.
        /// </summary>
        public static void StoreConfig(IStore metaStore, Guid id, Action<DatasourceConfig> set)
        {
            // The config id is the source id xor-ed with DS_CONFIG_ID, so each source gets its own
            // config record. The 20 ms poll period is set before the callback runs, so the
            // callback can override it.
            DatasourceConfig config = new DatasourceConfig { Id = id.Xor(DatasourceConfig.DS_CONFIG_ID), ParentId = id, PollPeriodms = 20 };
            set(config);
            metaStore.Create(config);
        }

        protected override IEnumerable<Record> QueryData()
        {
            Polls++;
            return new List<Record> { new DataPoint { Id = CHANNEL, Val = Polls, Timestamp = DateTime.UtcNow } };
        }

        protected override void HandleCommand(DatasourceCommand cmd)
        {
            lock (Commands)
                Commands.Add(cmd);
        }
    }
}
