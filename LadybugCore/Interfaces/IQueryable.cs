/*
 * Declares record lookups by predicate or by id; the id-based Where overloads accept an optional
 * predicate that defaults to null.
 */
using LadybugCore.Model;
using System;
using System.Collections.Generic;

namespace LadybugCore.Interfaces
{
    public interface IQueryable
    {
        /// <summary>
        /// Record here is a generic type parameter, which hides the model Record type within this
        /// method's signature.
        /// </summary>
        bool All<Record>(Func<Record, bool> predicate);
        Record First(Func<Record, bool> predicate);
        IEnumerable<Record> Where(Func<Record, bool> predicate);
        IEnumerable<Record> Where(Guid id, Func<Record, bool> predicate = null);
        IEnumerable<Record> Where(List<Guid> ids, Func<Record, bool> predicate = null);
        IEnumerable<Record> Get(IEnumerable<Guid> ids);
    }
}
