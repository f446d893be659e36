/*
 * Keeps records in memory by Id, each Id holding a list: under a DataPoint's Id the list grows
 * into a time series, while any other record is stored only when its Id's list is empty. Each
 * method that changes the store does so under one lock, and Create and Delete raise their events
 * only for what actually changed. Queries copy records into new lists while holding the lock, so
 * callers can enumerate them while other threads write. Save writes records as one protobuf list,
 * and Load reads such a file back through the same rule as Create but raises no event.
 */
using LadybugCore.Interfaces;
using LadybugCore.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LadybugCore.Services
{
    /// <summary>
    /// In-memory record store, kept by Id and saved to a file as protobuf.
    /// A DataPoint's Id is its channel, so one Id holds a time series; other records are one per Id.
    /// </summary>
    public class DataStore : IStore
    {
        /// <summary>
        /// The lists are not thread-safe; this class changes and copies them only while holding
        /// sync.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, List<Record>> cache = new ConcurrentDictionary<Guid, List<Record>>();
        private readonly object sync = new object();
        private readonly string fileName;

        /// <summary>
        /// The events are raised after the lock is released, so a slow handler does not hold up
        /// other threads using the store.
        /// </summary>
        public event Action<IEnumerable<Record>> Created;
        public event Action<IEnumerable<Record>> Updated;
        public event Action<IEnumerable<Guid>> Deleted;
        public event Action Cleared;

        /// <param name="fileName">the file that Load() reads; null for a store kept in memory only</param>
        public DataStore(string fileName = null)
        {
            this.fileName = fileName;
        }

        public void Create(Record record)
        {
            Create(new List<Record> { record });
        }

        /// <summary>
        /// Adds the records; a record other than a DataPoint whose Id is already stored is left out.
        /// </summary>
        public void Create(List<Record> records)
        {
            // Collecting the accepted records means Created carries only what was stored and is
            // not raised when nothing was.
            List<Record> created = new List<Record>();
            lock (sync)
            {
                foreach (Record record in records)
                {
                    if (Insert(record))
                    {
                        created.Add(record);
                    }
                }
            }
            if (created.Any())
            {
                Created?.Invoke(created);
            }
        }

        /// <summary>
        /// Two DataPoints with the same Id both go into the list, but a record of another type is
        /// refused once its Id holds anything, even if it only holds DataPoints.
        /// </summary>
        private bool Insert(Record record)
        {
            List<Record> list = cache.GetOrAdd(record.Id, id => new List<Record>());
            if (!(record is DataPoint) && list.Any())
            {
                return false;
            }
            list.Add(record);
            return true;
        }

        public ConcurrentDictionary<Guid, List<Record>> ReadCache()
        {
            return cache;
        }

        public IEnumerable<Record> Read(Guid id)
        {
            lock (sync)
            {
                // The copy is taken under the lock; an unknown Id gives an empty list, not null.
                return cache.TryGetValue(id, out List<Record> list) ? list.ToList() : new List<Record>();
            }
        }

        public IEnumerable<Record> Read(IEnumerable<Guid> ids)
        {
            // Each Id is read under its own lock, so the result is not one snapshot across all
            // Ids, and a repeated Id returns its records twice.
            return ids.SelectMany(Read).ToList();
        }

        public void Update(Record record)
        {
            Update(new List<Record> { record });
        }

        /// <summary>
        /// Replaces the stored record of the same Id (for a DataPoint, the same point or the one of its timestamp), or adds it.
        /// </summary>
        public void Update(List<Record> records)
        {
            lock (sync)
            {
                foreach (Record record in records)
                {
                    List<Record> list = cache.GetOrAdd(record.Id, id => new List<Record>());
                    // The exact record is found first by Equals. Failing that, a DataPoint
                    // replaces the point with the same timestamp, and any other record replaces
                    // the first entry that is not a DataPoint; otherwise the record is appended.
                    // For example, updating a series holding points at t1 and t2 with a new point
                    // at t2 replaces the second point, leaving two.
                    int index = list.IndexOf(record);
                    if (index < 0 && record is DataPoint point)
                    {
                        index = list.FindIndex(r => (r as DataPoint)?.Timestamp == point.Timestamp);
                    }
                    else if (index < 0)
                    {
                        index = list.FindIndex(r => !(r is DataPoint));
                    }
                    if (index < 0)
                    {
                        list.Add(record);
                    }
                    else
                    {
                        list[index] = record;
                    }
                }
            }
            // Raised with every record passed in, whether replaced or added, and even when the
            // list is empty.
            Updated?.Invoke(records);
        }

        public void Delete(Guid id)
        {
            Delete(new List<Guid> { id });
        }

        public void Delete(IEnumerable<Guid> ids)
        {
            List<Guid> deleted = new List<Guid>();
            lock (sync)
            {
                foreach (Guid id in ids)
                {
                    // The whole list goes, so a channel loses its entire series at once; Ids not
                    // in the store are left out of Deleted.
                    if (cache.TryRemove(id, out _))
                    {
                        deleted.Add(id);
                    }
                }
            }
            if (deleted.Any())
            {
                Deleted?.Invoke(deleted);
            }
        }

        public void Clear()
        {
            lock (sync)
            {
                cache.Clear();
            }
            // Listeners get Cleared, not Deleted, so no Ids are reported.
            Cleared?.Invoke();
        }

        private List<Record> AllRecords()
        {
            lock (sync)
            {
                // The flattened copy is taken under the lock; the query methods below filter it
                // outside the lock.
                return cache.Values.SelectMany(l => l).ToList();
            }
        }

        public bool All<T>(Func<T, bool> predicate)
        {
            // With no records of type T this returns true.
            return AllRecords().OfType<T>().All(predicate);
        }

        public Record First(Func<Record, bool> predicate)
        {
            // Returns null when nothing matches.
            return AllRecords().FirstOrDefault(predicate);
        }

        public IEnumerable<Record> Where(Func<Record, bool> predicate)
        {
            return AllRecords().Where(predicate).ToList();
        }

        public IEnumerable<Record> Where(Guid id, Func<Record, bool> predicate = null)
        {
            // A null predicate keeps every record of the Id.
            return Read(id).Where(predicate ?? (r => true)).ToList();
        }

        public IEnumerable<Record> Where(List<Guid> ids, Func<Record, bool> predicate = null)
        {
            return Read(ids).Where(predicate ?? (r => true)).ToList();
        }

        public IEnumerable<Record> Get(IEnumerable<Guid> ids)
        {
            return Read(ids);
        }

        public void Wait()
        {
            // The empty body returns only once any operation currently holding the lock has
            // finished.
            lock (sync)
            {
            }
        }

        public void RemoveExpiredDataPoints(DateTime expirationTimestamp, List<Guid> deletionIds = null)
        {
            lock (sync)
            {
                foreach (KeyValuePair<Guid, List<Record>> entry in cache)
                {
                    if (deletionIds == null || deletionIds.Contains(entry.Key))
                    {
                        // Only DataPoints older than the timestamp go; points at exactly that time
                        // and other records stay. A null deletionIds means every Id. No event is
                        // raised, and a list emptied here stays in the cache, so Create will again
                        // accept a record of another type under that Id.
                        entry.Value.RemoveAll(r => r is DataPoint point && point.Timestamp < expirationTimestamp);
                    }
                }
            }
        }

        public void Save(string filename)
        {
            SaveRecords(AllRecords(), filename);
        }

        public void SavePartial(IEnumerable<Guid> ids, string filename)
        {
            SaveRecords(Read(ids).ToList(), filename);
        }

        private static void SaveRecords(List<Record> records, string filename)
        {
            // File.Create overwrites an existing file.
            using (FileStream file = File.Create(filename))
            {
                ProtoBuf.Serializer.Serialize(file, records);
            }
        }

        public void Load()
        {
            // A store built without a file name loads nothing.
            if (fileName != null)
            {
                Load(fileName);
            }
        }

        /// <summary>
        /// Adds the records of the file, if it exists.
        /// </summary>
        public void Load(string filename)
        {
            // A missing file is not an error; the store is left as it is.
            if (!File.Exists(filename))
            {
                return;
            }
            List<Record> records;
            using (FileStream file = File.OpenRead(filename))
            {
                records = ProtoBuf.Serializer.Deserialize<List<Record>>(file);
            }
            lock (sync)
            {
                foreach (Record record in records)
                {
                    // Because this goes through Insert, a record of another type whose Id is
                    // already present is dropped, and Created is not raised.
                    Insert(record);
                }
            }
        }
    }
}
