using LadybugCore.Model;
using System;
using System.Collections.Generic;

namespace LadybugCore.Interfaces
{
    /// <summary>
    /// Store represents a database that provide functionality such as
    /// Real time access through the Database interface
    /// Query functionality through Query interface
    /// Data persistence through the Repository interface
    /// </summary>
    public interface IStore : IDatabase, IQueryable, IRepository
    {
        /// <summary>
        /// Wait takes no timeout or token, so any bound on how long it takes lies with the
        /// implementation.
        /// </summary>
        void Wait();
        /// <summary>
        /// Remove all data point records whose time stamp are before the provided expiration timestamp.
        /// Useful to self clean data in memory during runtime
        /// </summary>
        void RemoveExpiredDataPoints(DateTime expirationTimestamp, List<Guid> deletionIds = null);
    }
}
