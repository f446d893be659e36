/*
 * Converts between external objects and records; translation returns a sequence, so one object can
 * map to zero or more records.
 */
using System.Collections.Generic;
using LadybugCore.Model;

namespace LadybugCore.Services
{
    public interface IDataTranslator
    {
        IEnumerable<Record> TranslateToRecord(object obj);
        object RecordToObj(Record rec);
    }
}
