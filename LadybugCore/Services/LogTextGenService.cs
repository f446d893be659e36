/*
 * Writes UART, Ladybug and PenTouch log records that arrive in a data store to one text file per
 * source. The constructor creates the file for each requested source and subscribes to the store's
 * Created event. New records are filtered, grouped by source, ordered by timestamp, joined into
 * one text block per source and queued. A shared poller then dequeues one block every 10 ms,
 * appends it to its source's file, and pauses itself once the queue is empty. The file paths, the
 * queue and the poller are static, so all instances share them.
 */
using LadybugCore.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LadybugCore.Utilities;
using System.Text.RegularExpressions;
using LadybugCore.Interfaces;
namespace LadybugCore.Services 
{
    // This class is responsible for creating log files
    // For each ip instance a file will be created
   public class LogTextGenService
    {
        /// <summary>
        /// Paths of the per-source log files, set by the constructor; a source that was not listed
        /// at construction keeps an empty path.
        /// </summary>
        private static string SAM_FILE = string.Empty,UEFI_FILE = string.Empty,LADYBUG_FILE = string.Empty, PENTOUCH_FILE = string.Empty, SAMRAWUART_FILE = string.Empty;
        /// <summary>
        /// Lets only one file append run at a time: each write waits here before opening the file
        /// and releases in finally.
        /// </summary>
        private static SemaphoreSlim sema = new SemaphoreSlim(1,3);
        public static readonly string LogDir = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\Logs";
        // Here a concurrent queue is used to store the log datas which are indexed with the
        // register writes happened in the same time
        private static ConcurrentQueue<DataPoint> logQueue = new ConcurrentQueue<DataPoint>();
        /// <summary>
        /// Created when the first block is queued, then paused and resumed rather than recreated.
        /// </summary>
        private static FixedPeriodPoller pollLog = null;

        public LogTextGenService(IStore dataStore,List<Guid> logSources)        
        {
            
            if (!Directory.Exists(LogDir))
            {
                Directory.CreateDirectory(LogDir);
            }

            // Builds the path from the name and the date at construction, e.g. "SAM_UART" becomes
            // Logs\SAM_UART_dd_MM_yyyy.txt with the day, month and year filled in. The regex turns
            // whitespace, slashes, colons and "PM" into underscores, and an existing file is
            // reused so appends continue it.
            Func<string,string> createFile = (string fileName) =>
            {
                string log_file = fileName + "_" + DateTime.Now.Date.ToString("dd_MM_yyyy") + ".txt";
                log_file = Regex.Replace(log_file, @"(\s+|/|:|PM)", "_");
                log_file = LogDir + @"\" + log_file;

                if (!File.Exists(log_file))
                {
                    // Close releases the handle that File.Create returns, so later appends can
                    // open the file.
                    File.Create(log_file).Close();
                }

                return log_file;
            };


            // Guids other than the five known sources create no file.
            foreach(var source in logSources)
            {
                if (source == RequestData.UEFI_UART)
                {
                    UEFI_FILE = createFile("UEFI_UART");
                }
                else if (source == RequestData.SAM_UART)
                {
                    SAM_FILE = createFile("SAM_UART");
                }
                else if (source == RequestData.LADYBUG)
                {
                    LADYBUG_FILE = createFile("LADYBUG");
                }
                else if (source == RequestData.PENTOUCH)
                {
                    PENTOUCH_FILE = createFile("PENTOUCH");
                }
                else if(source == RequestData.SAM_RAW_UART)
                {
                    SAMRAWUART_FILE = createFile("SAM_RAW_UART");
                }
            }

            dataStore.Created += DataStore_Created;
        }

        private void DataStore_Created(IEnumerable<Record> obj)
        {
            if(obj != null)
            {
                // Keeps only records from the five log sources; other records in the same batch
                // are dropped.
                var validDp = obj.Where(rec => rec.Id == RequestData.LADYBUG || 
                                               rec.Id == RequestData.SAM_UART ||
                                               rec.Id == RequestData.UEFI_UART ||
                                               rec.Id == RequestData.PENTOUCH || 
                                               rec.Id == RequestData.SAM_RAW_UART).ToList();

                if(validDp.Count > 0)
                {
                    // Grouping and queuing run on the thread pool, so the Created event returns
                    // without waiting for them.
                    Task.Run(() => EnqueueLogs(validDp));
                }
            }
        }

        private static void CreateLogger(Guid id, string logData)
        {
            DataPoint dp = new DataPoint();
            // An empty block is dropped and does not wake the poller.
            if (!string.IsNullOrEmpty(logData))
            {
                dp.Id = id;
                dp.Log = logData;

                logQueue.Enqueue(dp);

                // The first block starts a poller with a 10 ms period; later blocks reset the
                // period and resume it in case it was paused.
                if(pollLog == null)
                {
                    pollLog = new FixedPeriodPoller("LogTextGenService",RunTextGenService,10);
                    pollLog.Continue();
                }
                else
                {
                    pollLog.SetPolltimeMs(10);
                    pollLog.Continue();
                }
            }
        }

        private static void RunTextGenService()
        {
            // Only one block is written per tick; a block whose Id matches no source is dequeued
            // and discarded.
            if (logQueue.TryDequeue(out DataPoint log))
            {
                if (log.Id == RequestData.LADYBUG)
                {
                    WriteSamUefiLadybugLog(LADYBUG_FILE, log.Log);
                }
                else if (log.Id == RequestData.SAM_UART)
                {
                    WriteSamUefiLadybugLog(SAM_FILE, log.Log);
                }
                else if(log.Id == RequestData.UEFI_UART)
                {
                    WriteSamUefiLadybugLog(UEFI_FILE, log.Log);
                }
                // Write PenTouch datapoints
                else if(log.Id == RequestData.PENTOUCH)
                {
                    WriteSamUefiLadybugLog(PENTOUCH_FILE, log.Log);
                }
                else if(log.Id == RequestData.SAM_RAW_UART)
                {
                    WriteSamUefiLadybugLog(SAMRAWUART_FILE, log.Log);
                }
            }
            else if(logQueue.IsEmpty)
            {
                pollLog.Pause();
            }
        }

        private static void WriteSamUefiLadybugLog(string fileName, string logData)
        {
            try
            {
                sema.Wait();
                // Opens in append mode and closes after each block; if the path is still empty the
                // constructor throws, and the catch turns that into a trace message.
                using (StreamWriter sw = new StreamWriter(fileName, true))
                {
                    sw.WriteLine(logData);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            finally
            {
                sema.Release();
            }
        }


        // Entry point for log extractor
        public static void EnqueueLogs(List<Record> records)
        {
            // Records that are not DataPoints are skipped, and each group holds one source's
            // points.
            var groupedLogs = records.Where(rec => rec is DataPoint)
                             .GroupBy(rec => rec.Id)
                             .Select(group => new { logData = group.ToList() });

            foreach(var x in groupedLogs)
            {
                var Logs = x.logData.OrderBy(data => ((DataPoint)data).Timestamp).ToList();

                if(Logs.Count > 0)
                {
                    // Raw SAM UART text is written without timestamps; every other source gets a
                    // timestamp on each line.
                    CreateLogger(Logs[0].Id, ExtractLogs(Logs, (Logs.First()).Id != RequestData.SAM_RAW_UART));
                }
            }
        }

        private static string ExtractLogs(List<Record> LogContainer, bool log_timestamp)
        {
            // With timestamps, each point becomes its Timestamp text, a tab, then its Log. Lines
            // are joined by the platform newline, so two points give "t1\tA", a newline, then
            // "t2\tB".
            var LogString = LogContainer.Select(lg => log_timestamp? ((DataPoint)lg).Timestamp.ToString() + "\t" + ((DataPoint)lg).Log: ((DataPoint)lg).Log).ToList();
            return string.Join(Environment.NewLine, LogString.ToArray());
        }
    }
}
