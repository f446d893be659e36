/*
 * Unit tests of the helpers that predictive hibernate builds on: the time share of a value within
 * a period, store lookups by time and interval, value presence in fifteen-minute windows, bit
 * array conversions with their argument errors, the timed event processor, and the model's day and
 * hour strings. Every point shares one series id and the fixed base time T0, so each expected
 * value follows from minute offsets alone. Only the timed event processor test depends on real
 * time and sleeps.
 */
using LadybugCore.Model;
using LadybugCore.Services;
using LadybugCore.Tests;
using SurfaceMLService.PredictiveHibernate;
using SurfaceMLService.Utilities;
using System.Collections;
using Xunit;
using Record = LadybugCore.Model.Record;

namespace SurfaceMLService.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Fixed base time; points are given as minute offsets from it.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2026, 6, 1, 12, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// A fresh id on each run, so the series shares no records with other ids.
        /// </summary>
        private static readonly Guid SERIES = Guid.NewGuid();

        private static DataPoint Point(int minutes, double val) => new DataPoint { Id = SERIES, Timestamp = T0.AddMinutes(minutes), Val = val };

        [Fact]
        public void TimeRatioOfAValueWithinAPeriod()
        {
            // Value 1 from 30 minutes before T0, 0 from minute 15 and 1 again from minute 45; over
            // the first hour, 1 holds for 0 to 15 and 45 to 60, 30 of 60 minutes, hence 0.5.
            List<DataPoint> series = new List<DataPoint> { Point(-30, 1), Point(15, 0), Point(45, 1) };

            // the value in effect at the start comes from the earlier point
            Assert.Equal(0.5f, DataPointParsing.GetDataValueTimeRatioWithinPeriod(series, 1, 0, T0, T0.AddHours(1), T0.AddDays(1)), 4);
            // without earlier points the initial value holds until the first one
            Assert.Equal(0.5f, DataPointParsing.GetDataValueTimeRatioWithinPeriod(series.Skip(1), 1, 1, T0, T0.AddHours(1), T0.AddDays(1)), 4);
            // Without the earlier point, an initial value of 0 holds until minute 15, so 1 holds
            // only from 45 to 60: 15 of 60 minutes is 0.25.
            Assert.Equal(0.25f, DataPointParsing.GetDataValueTimeRatioWithinPeriod(series.Skip(1), 1, 0, T0, T0.AddHours(1), T0.AddDays(1)), 4);
            // the period ends at the current time; a period in the future has no share
            Assert.Equal(0.75f, DataPointParsing.GetDataValueTimeRatioWithinPeriod(series, 1, 0, T0, T0.AddHours(1), T0.AddMinutes(20)), 4);
            // With the current time at minute 20, the period is cut to 20 minutes and 1 holds for
            // 15 of them: 0.75. A period that starts after the current time gives 0.
            Assert.Equal(0f, DataPointParsing.GetDataValueTimeRatioWithinPeriod(series, 1, 0, T0.AddHours(2), T0.AddHours(3), T0.AddHours(1)));
        }

        [Fact]
        public void StoreLookupsByTimeAndInterval()
        {
            DataStore store = new DataStore();
            // Created out of time order; the next line shows that reads come back sorted by
            // timestamp.
            store.Create(new List<Record> { Point(20, 2), Point(0, 0), Point(10, 1) });

            Assert.Equal(new double[] { 0, 1, 2 }, DataPointParsing.GetAllDataPoints(store, SERIES).Select(p => p.Val));
            // A point exactly at the time counts; at minute 19 the point of minute 10 is still the
            // latest, and before the first point the default -1 (or null) comes back.
            Assert.Equal(1, DataPointParsing.GetDataPointValuePriorOrEqualToTime(store, T0.AddMinutes(10), -1, SERIES));
            Assert.Equal(1, DataPointParsing.GetDataPointValuePriorOrEqualToTime(store, T0.AddMinutes(19), -1, SERIES));
            Assert.Equal(-1, DataPointParsing.GetDataPointValuePriorOrEqualToTime(store, T0.AddMinutes(-1), -1, SERIES));
            Assert.Null(DataPointParsing.GetDataPointPriorOrEqualToTime(store, T0.AddMinutes(-1), SERIES));
            // The two flags include the start and end bounds: both set gives 0, 1 and 2, an open
            // start drops the point at T0, and both open leave only minute 10.
            Assert.Equal(new double[] { 0, 1, 2 }, DataPointParsing.GetDataPointsWithinInterval(store, T0, T0.AddMinutes(20), SERIES, true, true).Select(p => p.Val));
            Assert.Equal(new double[] { 1, 2 }, DataPointParsing.GetDataPointsWithinInterval(store, T0, T0.AddMinutes(20), SERIES, false, true).Select(p => p.Val));
            Assert.Equal(new double[] { 1 }, DataPointParsing.GetDataPointsWithinInterval(store, T0, T0.AddMinutes(20), SERIES, false, false).Select(p => p.Val));
            // The latest timestamp of the series; an id with no points gives back the default
            // passed in.
            Assert.Equal(T0.AddMinutes(20), DataPointParsing.GetLatestDataStoreTimestamp(store, DateTime.MinValue, SERIES));
            Assert.Equal(DateTime.MinValue, DataPointParsing.GetLatestDataStoreTimestamp(store, DateTime.MinValue, Guid.NewGuid()));
        }

        [Fact]
        public void ValuePresenceInFifteenMinuteWindows()
        {
            // The current time falls 7 minutes after T0.
            DateTime now = T0.AddMinutes(7);
            // value 1 from 60 to 20 minutes before the current window, 0 after
            List<DataPoint> series = new List<DataPoint> { Point(-60, 1), Point(-20, 0) };

            // Window 1 is the most recent and holds only 0, so false; windows 2 to 4 each overlap
            // the time when the value was 1.
            BitArray present = PredictiveHibernateDataManager.WasValuePresentInTimeWindows(series, new[] { 1, 2, 3, 4 }, 1, 0, now);
            Assert.Equal(new[] { false, true, true, true }, present.Cast<bool>());
            // The inverted check asks whether any other value was present: windows 1 and 2 see the
            // 0, while windows 3 and 4 held 1 throughout.
            BitArray notAlways = PredictiveHibernateDataManager.WasValuePresentInTimeWindows(series, new[] { 1, 2, 3, 4 }, 1, 0, now, invertCheck: true);
            Assert.Equal(new[] { true, true, false, false }, notAlways.Cast<bool>());
        }

        [Fact]
        public void BitArrayConversionsAndTheirErrors()
        {
            // 11 is binary 1011; in 6 bits with bit 0 written first, this gives "110100", and
            // converting back gives 11.
            BitArray bits = Utility.UInt64ToBitArray(0b1011, 6);
            Assert.Equal("110100", Utility.BitArrayToString(bits));
            Assert.Equal(11ul, Utility.BitArrayToUInt64(bits));
            Assert.Equal("110100", Utility.BitArrayToString(Utility.StringToBitArray("110100", 6)));

            // Bit counts above 64 or below 0 are rejected.
            Assert.Throws<ArgumentException>(() => Utility.UInt64ToBitArray(1, 65));
            Assert.Throws<ArgumentException>(() => Utility.UInt64ToBitArray(1, -1));
            Assert.Throws<ArgumentNullException>(() => Utility.BitArrayToUInt64(null));
            // A 65-bit array can't fit in a ulong.
            Assert.Throws<ArgumentException>(() => Utility.BitArrayToUInt64(new BitArray(65)));
            Assert.Throws<ArgumentNullException>(() => Utility.BitArrayToString(null));
            Assert.Throws<ArgumentNullException>(() => Utility.StringToBitArray(null, 1));
            // Only '0' and '1' are accepted.
            Assert.Throws<ArgumentException>(() => Utility.StringToBitArray("10x", 3));
        }

        [Fact]
        public void TimedEventProcessorRunsTriggeredDeferredAndPeriodicActions()
        {
            // runs is incremented with Interlocked because the action runs on other threads;
            // thread records which thread ran it last.
            int runs = 0, thread = 0;
            using TimedEventProcessor processor = new TimedEventProcessor(() => { thread = Environment.CurrentManagedThreadId; Interlocked.Increment(ref runs); }, "test", false, 100000);

            // The triggered action runs once, on a thread other than the test's.
            processor.TriggerAction();
            Assert.True(Wait.Until(() => runs == 1));
            Assert.NotEqual(Environment.CurrentManagedThreadId, thread);

            // Deferred by 200: not yet run after 100, then run once.
            processor.TriggerActionAfterTime(200);
            Thread.Sleep(100);
            Assert.Equal(1, runs);
            Assert.True(Wait.Until(() => runs == 2));

            using TimedEventProcessor periodic = new TimedEventProcessor(() => Interlocked.Increment(ref runs), "periodic", false, 30);
            Assert.True(Wait.Until(() => runs >= 5));
            // The sleep lets a run already in flight finish before the count is taken; it must
            // then stay fixed for 150.
            periodic.StopTimer();
            Thread.Sleep(50);
            int stopped = runs;
            Thread.Sleep(150);
            Assert.Equal(stopped, runs);
        }

        [Fact]
        public void PredictiveHibernateDayAndHourStrings()
        {
            // Days are numbered from Monday as 1, so Sunday is 7; an int is written as it is.
            Assert.Equal("7", PredictiveHibernateModel.ConvertDayOfWeekToString(DayOfWeek.Sunday));
            Assert.Equal("1", PredictiveHibernateModel.ConvertDayOfWeekToString(DayOfWeek.Monday));
            Assert.Equal("6", PredictiveHibernateModel.ConvertDayOfWeekToString(DayOfWeek.Saturday));
            Assert.Equal("3", PredictiveHibernateModel.ConvertDayOfWeekToString(3));
            // Hours are zero-padded to two digits.
            Assert.Equal("05", PredictiveHibernateModel.ConvertHourOfDayToString(5));
            Assert.Equal("23", PredictiveHibernateModel.ConvertHourOfDayToString(23));
        }
    }
}
