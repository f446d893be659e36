/*
 * Exports every DataPoint of a store to a CSV file in time order, naming each row after the
 * DataItemMeta found under the same Id in a second store. Any file already at path is overwritten.
 */
using LadybugCore.Interfaces;
using LadybugCore.Model;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace LadybugCore.Utilities
{
    public static class CsvDataTranslator
    {
        /// <summary>
        /// Writes one row per stored data point: time, the UI name of its DataItemMeta, value and log.
        /// </summary>
        public static void CreateCsv(string path, IStore store, IStore metaStore)
        {
            using (StreamWriter writer = new StreamWriter(path, false))
            {
                writer.WriteLine("Timestamp,Name,Value,Log");
                foreach (DataPoint point in store.Where(r => r is DataPoint).Cast<DataPoint>().OrderBy(p => p.Timestamp))
                {
                    DataItemMeta meta = metaStore.Read(point.Id).OfType<DataItemMeta>().FirstOrDefault();
                    // Without a DataItemMeta, the row is named by its Id as text.
                    string name = meta?.UIName ?? point.Id.ToString();
                    writer.WriteLine(string.Join(",",
                        point.Timestamp.ToString("o", CultureInfo.InvariantCulture),
                        Quote(name),
                        point.Val.ToString(CultureInfo.InvariantCulture),
                        Quote(point.Log ?? string.Empty)));
                }
            }
        }

        private static string Quote(string text)
        {
            // Embedded quotes are doubled, so say "hi" is written as "say ""hi""" and commas
            // inside the text do not split the column.
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }
    }
}
