using LadybugCore.Model;
using System;
using System.Collections.Generic;

namespace LadybugCore.Interfaces
{
    /// <summary>
    /// Provide read and write to data source functionality.
    /// Used by IStore interface.
    /// </summary>
    public interface IRepository
    {
        /// <summary>
        /// Save writes every record to the file, unlike SavePartial, which keeps only the ids
        /// given.
        /// </summary>
        void Save(string filename);
        void Clear();
        /// <summary>
        /// The parameterless Load uses a source chosen by the implementation.
        /// </summary>
        void Load();
        void Load(string filename);
        /// <summary>
        /// Saves the data to disk with only the records specified.
        /// This method is to save disk space
        /// </summary>
        void SavePartial(IEnumerable<Guid> ids, string filename);
    }
}
