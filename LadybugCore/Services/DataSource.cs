/*
 * Base class for a data source that periodically queries records and publishes them to a local
 * store, a DataClient, or both. The constructor loads or creates the source's config and
 * descriptor in the meta store, then builds a poller whose ticks call QueryData and then
 * PublishData. Records from the client or from SendCommand pass through ClientReceivedRecord,
 * which can republish the descriptor, apply a new poll config, or hand commands to HandleCommand.
 * Subclasses override QueryData and HandleCommand and can register item metadata with
 * TryCreateDataItemMeta.
 */
using LadybugCore.Interfaces;
using LadybugCore.Model;
using LadybugCore.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LadybugCore.Services
{
    public class DataSource : IDisposable
    {
        /// <summary>
        /// Descriptor record kept in the meta store under an Id equal to SourceId; the constructor
        /// creates it when it is absent.
        /// </summary>
        protected DataSourceDescriptor Descriptor;
        private Guid sourceId = Guid.Empty;
        public Guid SourceId
        {
            get { return sourceId; }
        }
        protected DataClient Client;
        /// <summary>
        /// Config read from or created in the meta store by the constructor; ClientReceivedRecord
        /// and PollerPaused later change this object.
        /// </summary>
        protected DatasourceConfig dsConfig;
        private FixedPeriodPoller poller;

        protected IStore store, metaStore, ramStore;
        public DataSource(string name, Guid source_id, IStore store, IStore meta_store, IStore ram_store,
            DataClient client = null, bool auto_start = false)
        {
            sourceId = source_id;
            this.store = store;
            this.metaStore = meta_store;
            this.ramStore = ram_store;
            this.Client = client;

            // The config id is sourceId combined with DS_CONFIG_ID through Xor, so each source has
            // its own config record. If none is stored, a new one is created with ParentId set to
            // the source, using LOCAL_AND_TCP storage only when a client is given.
            DatasourceConfig tmpConfig = meta_store.Read(sourceId.Xor(DatasourceConfig.DS_CONFIG_ID)).FirstOrDefault() as DatasourceConfig;
            if (tmpConfig == null)
            {
                tmpConfig = new DatasourceConfig() { Id = sourceId.Xor(DatasourceConfig.DS_CONFIG_ID), ParentId = source_id };
                if (Client != null)
                    tmpConfig.StorageMode = DatasourceConfig.STORAGE_MODE.LOCAL_AND_TCP;
                meta_store.Create(tmpConfig);
            }
            // Records pushed from the client take the same path as SendCommand input.
            if(Client != null)
                Client.ReceivedRecord += ClientReceivedRecord;

            dsConfig = tmpConfig;
            // With TranslateToCsv set, both stores are loaded and exported to OutputFile plus
            // ".csv" before collection starts.
            if (dsConfig.TranslateToCsv)
            {
                store.Load();
                meta_store.Load();
                CsvDataTranslator.CreateCsv(dsConfig.OutputFile + ".csv", store, meta_store);
            }

            Descriptor = meta_store.Read(SourceId).FirstOrDefault() as DataSourceDescriptor;
            if (Descriptor == null)
            {
                Descriptor = new DataSourceDescriptor() { Id = source_id, Name = name };
                meta_store.Create(Descriptor);
            }
                
            // Subscribed after the config and descriptor are created, so those initial Create
            // calls are not forwarded; later meta changes reach the client through metaChanged.
            meta_store.Created += metaChanged;
            meta_store.Updated += metaChanged;

            // The period comes from the loaded config, so the config must be resolved before this
            // line; each tick runs PollData.
            poller = new FixedPeriodPoller(name + " data poller", PollData, dsConfig.PollPeriodms, true, null);

            if(auto_start)
                this.dsConfig.collectionMode = DatasourceConfig.COLLECTION_MODE.POLL_AND_PUSH;               

            // Starts or pauses the poller according to the collection mode.
            UpdateCollectionMode();

            if (dsConfig.TranslateToCsv)
            {
                CsvDataTranslator.CreateCsv(dsConfig.OutputFile + ".csv", this.store, meta_store);
            }
        }

        /// <summary>
        /// Attached to the poller's Paused event only in POLL_AND_PUSH mode; it records the timed
        /// stop by setting the mode to PAUSED.
        /// </summary>
        private void PollerPaused()
        {
            dsConfig.CollectionMode = DatasourceConfig.COLLECTION_MODE.PAUSED;
        }

        private void metaChanged(IEnumerable<Record> records)
        {
            if (Client != null)
                Client.Write(records);
        }

        /// <summary>
        /// In POLL_AND_PUSH the poller resumes and is told to pause after
        /// CollectionDurationSeconds, so 60 gives a one-minute collection window. Any other mode
        /// pauses the poller and detaches PollerPaused.
        /// </summary>
        protected void UpdateCollectionMode()
        {
            switch (dsConfig.CollectionMode)
            {
                case DatasourceConfig.COLLECTION_MODE.POLL_AND_PUSH:
                    poller.PauseInDuration(dsConfig.CollectionDurationSeconds);
                    poller.Continue();
                    poller.Paused += PollerPaused;
                    break;
                default:
                    poller.Pause();
                    poller.Paused -= PollerPaused;
                    break;
            }
        }

        private void PollData()
        {
            PublishData(QueryData());
        }

        /// <summary>
        /// The base version returns an empty list, so a source that doesn't override this publishes
        /// nothing.
        /// </summary>
        virtual protected IEnumerable<Record> QueryData()
        {
            return new List<Record>();
        }


        /// <summary>
        /// Sends one record through the same handling as client records; DatasourceManager delivers
        /// records this way.
        /// </summary>
        public void SendCommand(Record record)
        {
            ClientReceivedRecord(new List<Record>() { record });
        }
        /// <summary>
        /// Records that match no branch are ignored, and config and command records count only when
        /// their ParentId equals this source's id.
        /// </summary>
        virtual protected void ClientReceivedRecord(IList<Record> obj)
        {
            if(obj != null)
            {
                foreach(var rec in obj)
                {
                   
                    if (rec is RequestData)
                    {
                        if ((rec as RequestData).RequestId == RequestData.REQUEST_ID.REQUEST_DESCRIPTOR)
                            PublishDescriptor();
                    }
                    else if (rec is DatasourceConfig && rec.ParentId == SourceId)
                    {
                        DatasourceConfig tmpConfig = (rec as DatasourceConfig);

                        // A period must exceed MIN_POLL_PERIOD_MS (10), so 10 is rejected and 11
                        // accepted. On rejection the duration and mode are not applied either, but
                        // UpdateCollectionMode still runs with the current mode.
                        if (tmpConfig.PollPeriodms > DatasourceConfigParser.MIN_POLL_PERIOD_MS)
                        {
                            dsConfig.PollPeriodms = tmpConfig.PollPeriodms;
                            dsConfig.CollectionDurationSeconds = tmpConfig.CollectionDurationSeconds;
                            poller.SetPolltimeMs(tmpConfig.PollPeriodms);
                            dsConfig.CollectionMode = tmpConfig.CollectionMode;
                        }
                        UpdateCollectionMode();
                    }
                    else if (rec is DatasourceCommand && rec.ParentId == SourceId)
                    {
                        // can be commands enable/disable, poller enable/disable, specific source commands
                        HandleCommand(rec as DatasourceCommand);
                    }
                }
            }
        }
        virtual protected void HandleCommand(DatasourceCommand cmd) { }

        protected void PublishData(IEnumerable<Record> records)
        {
            // Records are sorted by ascending Timestamp, so every record must be a DataPoint or
            // the key selector throws. The sorted sequence is lazy, so each consumer below
            // enumerates it again.
            IOrderedEnumerable<Record> ordRecords = records.OrderBy((r) => (r as DataPoint).Timestamp);
            // A storage mode outside these three cases drops the records.
            switch (dsConfig.StorageMode)
            {
                case DatasourceConfig.STORAGE_MODE.LOCAL_AND_TCP:
                    if (Client != null)
                        Client.Write(ordRecords);
                    store.Create(ordRecords.ToList());
                    break;
                case DatasourceConfig.STORAGE_MODE.LOCAL_FILE:
                    store.Create(ordRecords.ToList());
                    break;
                case DatasourceConfig.STORAGE_MODE.TCP_IP:
                    if(Client != null)
                        Client.Write(ordRecords);
                    break;
            }
        }
        /// <summary>
        /// Sends the descriptor and every meta record whose ParentId is this source, such as the
        /// config and item metadata.
        /// </summary>
        private void PublishDescriptor()
        {
            if(Client!=null)
                Client.Write(metaStore.Where((r) => r.Id == this.SourceId || r.ParentId == this.SourceId));
        }

        public virtual void Dispose()
        {
            poller.Stop();
        }
        /// <summary>
        /// Creates only the metas whose Id is not yet in the meta store, so repeating a call with
        /// the same list adds no duplicates.
        /// </summary>
        protected void TryCreateDataItemMeta(IEnumerable<DataItemMeta> metas)
        {
            foreach(DataItemMeta metaDesc in metas)
            {
                if (!metaStore.Read(metaDesc.Id).Any())
                    metaStore.Create(metaDesc);
            }
        }

        /// <summary>
        /// Enabled DataItemMeta children of this source. The query is lazy and reads the meta store
        /// when it is enumerated.
        /// </summary>
        protected IEnumerable<DataItemMeta> GetActiveDataItemMetas()
        {
            return metaStore.Where((r) => r.ParentId == this.sourceId && r is DataItemMeta && (r as DataItemMeta).Enabled).Select((r) => r as DataItemMeta);
        }

        /// <summary>
        /// Reapplies the period and collection window from dsConfig; afterwards the poller runs
        /// only in POLL_AND_PUSH mode.
        /// </summary>
        protected void ResetPoller(bool immediateRetrigger = false)
        {
            poller.SetPolltimeMs(dsConfig.PollPeriodms);
            poller.PauseInDuration(dsConfig.CollectionDurationSeconds);
            poller.Reset(dsConfig.CollectionMode == DatasourceConfig.COLLECTION_MODE.POLL_AND_PUSH, immediateRetrigger);
        }
    }
}
