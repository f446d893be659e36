using LadybugCore.Interfaces;
using LadybugCore.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SurfaceMLService.Utilities
{
    /// <summary>
    /// Queries of the data point series in a store, and the share of a period during which a series held a value.
    /// </summary>
    public static class DataPointParsing
    {
        /// <summary>
        /// Share (0..1) of the period during which the series equalled value. The value in effect at periodStart is
        /// that of the last point at or before it, else initialValue. The period ends at currentTime at the latest.
        /// </summary>
        public static float GetDataValueTimeRatioWithinPeriod(IEnumerable<DataPoint> orderedData, double value, double initialValue, DateTime periodStart, DateTime periodEnd, DateTime currentTime)
        {
            // The period is cut off at currentTime. An empty or reversed period gives 0, so the
            // division at the end never has a zero span.
            DateTime end = periodEnd < currentTime ? periodEnd : currentTime;
            if (end <= periodStart)
            {
                return 0;
            }

            double current = initialValue;
            DateTime since = periodStart;
            TimeSpan matched = TimeSpan.Zero;
            // The input is sorted again here, so it need not arrive in order. Points at or before
            // periodStart only set the value in effect at the start.
            foreach (DataPoint point in orderedData.OrderBy(p => p.Timestamp))
            {
                if (point.Timestamp <= periodStart)
                {
                    current = point.Val;
                    continue;
                }
                // A point at or after the end changes nothing inside the period.
                if (point.Timestamp >= end)
                {
                    break;
                }
                // The comparison is exact double equality, so only an identical stored value
                // counts.
                if (current == value)
                {
                    matched += point.Timestamp - since;
                }
                current = point.Val;
                since = point.Timestamp;
            }
            // The last value in effect runs on until the end.
            if (current == value)
            {
                matched += end - since;
            }

            // For example, with a period of 10:00 to 11:00, currentTime 10:30 and the value held
            // from 10:15, the result is 15 / 30 = 0.5.
            return (float)(matched.TotalMilliseconds / (end - periodStart).TotalMilliseconds);
        }

        /// <summary>
        /// The value of the last point of the series at or before the time, else defaultValue.
        /// </summary>
        public static double GetDataPointValuePriorOrEqualToTime(IStore store, DateTime time, double defaultValue, Guid id)
        {
            DataPoint point = GetDataPointPriorOrEqualToTime(store, time, id);
            return point != null ? point.Val : defaultValue;
        }

        /// <summary>
        /// The last point of the series at or before the time, null when there is none.
        /// </summary>
        public static DataPoint GetDataPointPriorOrEqualToTime(IStore store, DateTime time, Guid id)
        {
            // GetAllDataPoints is sorted by time, so the last match is the latest point at or
            // before the time.
            return GetAllDataPoints(store, id).LastOrDefault(p => p.Timestamp <= time);
        }

        /// <summary>
        /// Every point of the series, in time order.
        /// </summary>
        public static List<DataPoint> GetAllDataPoints(IStore store, Guid id)
        {
            // OfType keeps only DataPoint entries, so other records under the id are left out.
            return store.Read(id).OfType<DataPoint>().OrderBy(p => p.Timestamp).ToList();
        }

        /// <summary>
        /// The points of the series within the interval, in time order.
        /// </summary>
        /// <param name="invLimitAdj">true: the interval includes its start; false: a point at start is left out</param>
        /// <param name="exLimitAdj">true: the interval includes its end; false: a point at end is left out</param>
        public static List<DataPoint> GetDataPointsWithinInterval(IStore store, DateTime start, DateTime end, Guid id, bool invLimitAdj, bool exLimitAdj)
        {
            return GetAllDataPoints(store, id)
                .Where(p => (invLimitAdj ? p.Timestamp >= start : p.Timestamp > start)
                         && (exLimitAdj ? p.Timestamp <= end : p.Timestamp < end))
                .ToList();
        }

        /// <summary>
        /// The time of the latest point of the series, else defaultTimestamp.
        /// </summary>
        public static DateTime GetLatestDataStoreTimestamp(IStore store, DateTime defaultTimestamp, Guid id)
        {
            List<DataPoint> points = GetAllDataPoints(store, id);
            return points.Any() ? points.Max(p => p.Timestamp) : defaultTimestamp;
        }
    }
}
