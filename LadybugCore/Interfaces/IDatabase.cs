using LadybugCore.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace LadybugCore.Interfaces
{
    public interface IDatabase
    {
        /// <summary>
        /// Created and Updated carry the affected records in batches, while Deleted carries only
        /// their ids.
        /// </summary>
        public event Action<IEnumerable<Record>> Created;
        public event Action<IEnumerable<Record>> Updated;
        public event Action<IEnumerable<Guid>> Deleted;
        public event Action Cleared;
        void Create(List<Record> records);
        /// <summary>
        /// Each Guid maps to a list, so one id can hold several records; Read(Guid) returns a
        /// sequence for the same reason.
        /// </summary>
        ConcurrentDictionary<Guid, List<Record>> ReadCache();
        IEnumerable<Record> Read(IEnumerable<Guid> ids);
        void Delete(IEnumerable<Guid> ids);
        void Update(List<Record> records);

        /// <summary>
        /// Convenient wrapper to create a single record
        /// </summary>
        void Create(Record record);
        /// <summary>
        /// Convenient wrapper to read a single record
        /// </summary>
        IEnumerable<Record> Read(Guid id);
        /// <summary>
        /// Convenient wrapper to delete a single record by guid
        /// </summary>
        void Delete(Guid id);
        /// <summary>
        /// Convenient wrapper to update a single record
        /// </summary>
        void Update(Record record);
    }
}
