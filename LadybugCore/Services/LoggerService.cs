/*
 * Static logging front end that turns Error, Warning and Info calls into DataPoint records in a
 * shared store. Each overload formats the message with its level and an optional module, and the
 * dCard overloads also replace the record Id. The dataStore field must be assigned before the
 * first call.
 */
using System;
using System.Diagnostics.Tracing;
using LadybugCore.Interfaces;
using LadybugCore.Model;

namespace LadybugCore.Services
{
    public static class LoggerService
    {
        /// <summary>
        /// Target store; a call made while this is null throws NullReferenceException.
        /// </summary>
        public static IStore dataStore;

        #region ERROR
        public static void Error(string message)
        {
            WriteLog(message, "ERROR");
        }
        public static void Error(string message, string module)
        {
            WriteLog(message, "ERROR", module);
        }
        public static void Error(string message, string module, Guid dCard)
        {
            WriteLog(message, "ERROR", module, dCard);
        }

        /// <summary>
        /// Only the exception's Message is logged; the stack trace and inner exceptions are not.
        /// </summary>
        public static void Error(Exception ex)
        {
            WriteLog(ex.Message, "ERROR");
        }
        public static void Error(Exception ex, string module)
        {
            WriteLog(ex.Message, "ERROR", module);
        }
        public static void Error(Exception ex, string module, Guid dCard)
        {
            WriteLog(ex.Message, "ERROR", module, dCard);
        }
        #endregion
        #region WARNING
        public static void Warning(string message)
        {
            WriteLog(message, "WARNING");
        }
        public static void Warning(string message, string module)
        {
            WriteLog(message, "WARNING", module);
        }
        public static void Warning(string message, string module, Guid dCard)
        {
            WriteLog(message, "WARNING", module, dCard);
        }
        #endregion
        #region INFO
        public static void Info(string message)
        {
            WriteLog(message, "INFO");
        }
        public static void Info(string message, string module)
        {
            WriteLog(message, "INFO", module);
        }
        public static void Info(string message, string module, Guid dCard)
        {
            WriteLog(message, "INFO", module, dCard);
        }
        #endregion
        /// <summary>
        /// Logs under the SAM_UART id, so Error("disk full") gives "USER_INPUT: |ERROR| disk full".
        /// The record is passed to both Create and Update, so subscribers of either event see it.
        /// </summary>
        private static void WriteLog(string message, string type)
        {
            var dataPoint = new DataPoint
            { Id = RequestData.SAM_UART, Log = "USER_INPUT: |" + type + "| " + message, Timestamp = DateTime.Now };
            dataStore.Create(dataPoint);
            dataStore.Update(dataPoint);
        }
        /// <summary>
        /// The module is appended after a bar, so Warning("slow", "Sensor") gives "USER_INPUT:
        /// |WARNING| slow |Sensor".
        /// </summary>
        private static void WriteLog(string message, string type, string module)
        {
            var dataPoint = new DataPoint
            { Id = RequestData.SAM_UART, Log = "USER_INPUT: |" + type + "| " + message + " |" + module, Timestamp = DateTime.Now };
            dataStore.Create(dataPoint);
            dataStore.Update(dataPoint);
        }
        /// <summary>
        /// Same text as the module overload, but the record Id is dCard instead of SAM_UART.
        /// </summary>
        private static void WriteLog(string message, string type, string module, Guid dCard)
        {
            var dataPoint = new DataPoint
            { Id = dCard, Log = "USER_INPUT: |" + type + "| " + message + " |" + module, Timestamp = DateTime.Now };
            dataStore.Create(dataPoint);
            dataStore.Update(dataPoint);
        }

    }
}
