/*
 * Tests DataStore on its own: the events raised by create, update, delete and clear, how data
 * points with one Id form a time series, and the query methods. It also covers saving and loading
 * whole or partial files, expiry of old points, and creation from several threads at once. Point
 * builds a DataPoint whose Id serves as its channel, so many points can share one Id. A second
 * descriptor with an existing Id, by contrast, is rejected.
 */
using LadybugCore.Interfaces;
using LadybugCore.Model;
using LadybugCore.Services;
using Xunit;
using Record = LadybugCore.Model.Record;

namespace LadybugCore.Tests
{
    public class StoreTests
    {
        private static DataPoint Point(Guid id, DateTime time, double val) => new DataPoint { Id = id, Timestamp = time, Val = val };

        [Fact]
        public void StoreRaisesEventsWithWhatItTouched()
        {
            DataStore store = new DataStore();
            List<Record> created = new List<Record>(), updated = new List<Record>();
            List<Guid> deleted = new List<Guid>();
            bool cleared = false;
            store.Created += r => created.AddRange(r);
            store.Updated += r => updated.AddRange(r);
            store.Deleted += ids => deleted.AddRange(ids);
            store.Cleared += () => cleared = true;

            DataSourceDescriptor descriptor = new DataSourceDescriptor { Id = Guid.NewGuid(), Name = "first" };
            store.Create(descriptor);
            // A second record with an existing Id is ignored: no Created event is raised and the
            // stored name stays "first".
            store.Create(new DataSourceDescriptor { Id = descriptor.Id, Name = "second" });
            Assert.Equal(new Record[] { descriptor }, created);
            Assert.Equal("first", ((DataSourceDescriptor)store.Read(descriptor.Id).Single()).Name);

            DataSourceDescriptor replacement = new DataSourceDescriptor { Id = descriptor.Id, Name = "third" };
            // Update replaces the record with that Id and reports the new object in the event.
            store.Update(replacement);
            Assert.Equal(new Record[] { replacement }, updated);
            Assert.Equal("third", ((DataSourceDescriptor)store.Read(descriptor.Id).Single()).Name);

            // Deleting a known Id and an unknown one reports only the Id that existed.
            store.Delete(new[] { descriptor.Id, Guid.NewGuid() });
            Assert.Equal(new[] { descriptor.Id }, deleted);
            Assert.Empty(store.Read(descriptor.Id));

            store.Create(Point(Guid.NewGuid(), DateTime.UtcNow, 1));
            store.Clear();
            Assert.True(cleared);
            Assert.Empty(store.Where(r => true));
        }

        [Fact]
        public void DataPointsFormASeriesAndUpdateTheirOwnPoint()
        {
            DataStore store = new DataStore();
            Guid channel = Guid.NewGuid();
            DateTime t0 = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            DataPoint first = Point(channel, t0, 1);
            // Two points with the same timestamp and a third a minute later are all kept under one
            // channel.
            store.Create(new List<Record> { first, Point(channel, t0, 2), Point(channel, t0.AddMinutes(1), 3) });
            Assert.Equal(3, store.Read(channel).Count());

            first.Log = "updated";
            // Updating a point already in the store leaves three points. A new object with an
            // existing point's timestamp replaces that value, so 3 becomes 30. One with a new
            // timestamp is added, which makes four.
            store.Update(first);
            Assert.Equal(3, store.Read(channel).Count());
            store.Update(Point(channel, t0.AddMinutes(1), 30));
            Assert.Equal(new double[] { 1, 2, 30 }, store.Read(channel).Cast<DataPoint>().Select(p => p.Val));
            store.Update(Point(channel, t0.AddMinutes(2), 4));
            Assert.Equal(4, store.Read(channel).Count());
        }

        [Fact]
        public void QueriesWorkOnTheStoredRecords()
        {
            DataStore store = new DataStore();
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            DateTime t0 = DateTime.UtcNow;
            // Three points on channels a and b, plus a descriptor with its own Id whose ParentId
            // is a.
            store.Create(new List<Record> { Point(a, t0, 1), Point(a, t0.AddSeconds(1), 2), Point(b, t0, 3), new DataSourceDescriptor { Id = Guid.NewGuid(), ParentId = a } });

            // Where(Guid) matches by Id, so the descriptor under a is not counted. The list
            // overloads match any listed Id, and the extra predicate narrows the result.
            Assert.Equal(2, store.Where(a).Count());
            Assert.Equal(2.0, ((DataPoint)store.Where(a, r => (r as DataPoint).Timestamp == t0.AddSeconds(1)).Single()).Val);
            Assert.Equal(3, store.Where(new List<Guid> { a, b }).Count());
            Assert.Single(store.Where(new List<Guid> { a, b }, r => (r as DataPoint).Val > 2));
            Assert.Single(store.Where(r => r.ParentId == a));
            Assert.Equal(3, store.Get(new[] { a, b }).Count());
            Assert.Equal(3.0, ((DataPoint)store.First(r => r.Id == b)).Val);
            Assert.Null(store.First(r => r.Id == Guid.NewGuid()));
            // All<T> tests only records of type T, so the descriptor cannot fail the predicate.
            // The second call fails on the point with value 3.
            Assert.True(store.All<DataPoint>(p => p.Timestamp >= t0));
            Assert.False(store.All<DataPoint>(p => p.Val < 3));
            Assert.Equal(3, store.ReadCache().Count);
        }

        [Fact]
        public void SaveLoadSavePartialAndExpiry()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            string partial = file + ".partial";
            try
            {
                DataStore store = new DataStore();
                Guid a = Guid.NewGuid(), b = Guid.NewGuid();
                DateTime now = DateTime.UtcNow;
                // Two points a day apart on a, one two-day-old point on b, and a config with its
                // own Id.
                store.Create(new List<Record> { Point(a, now.AddDays(-2), 1), Point(a, now, 2), Point(b, now.AddDays(-2), 3), new DatasourceConfig { Id = Guid.NewGuid(), PollPeriodms = 42 } });
                store.Save(file);
                // Only channel a is written to the partial file, so it holds two records.
                store.SavePartial(new[] { a }, partial);

                DataStore loaded = new DataStore(file);
                loaded.Load();
                Assert.Equal(4, loaded.Where(r => true).Count());
                Assert.Equal(42, loaded.Where(r => r is DatasourceConfig).Cast<DatasourceConfig>().Single().PollPeriodms);
                Assert.Equal(now, loaded.Read(a).Cast<DataPoint>().Max(p => p.Timestamp));
                // Timestamps keep their value through save and load and come back with UTC Kind.
                Assert.Equal(DateTimeKind.Utc, loaded.Read(a).Cast<DataPoint>().First().Timestamp.Kind);

                DataStore partialStore = new DataStore();
                partialStore.Load(partial);
                Assert.Equal(2, partialStore.Where(r => true).Count());
                Assert.Empty(partialStore.Read(b));

                // With an Id list, expiry removes old points only on the listed channels, so b
                // keeps its old point until the call without a list. The config is not a data
                // point and survives both calls.
                loaded.RemoveExpiredDataPoints(now.AddDays(-1), new List<Guid> { a });
                Assert.Single(loaded.Read(a));
                Assert.Single(loaded.Read(b));
                loaded.RemoveExpiredDataPoints(now.AddDays(-1));
                Assert.Empty(loaded.Read(b));
                Assert.Single(loaded.Where(r => r is DatasourceConfig));
            }
            finally
            {
                File.Delete(file);
                File.Delete(partial);
            }
        }

        [Fact]
        public void ConcurrentWritersKeepEveryPoint()
        {
            DataStore store = new DataStore();
            Guid channel = Guid.NewGuid();
            // Eight parallel iterations add 200 points each, possibly with equal timestamps. All 8
            // x 200 = 1600 points must remain, so concurrent Create calls must neither lose points
            // nor merge them.
            Parallel.For(0, 8, i =>
            {
                for (int j = 0; j < 200; j++)
                    store.Create(Point(channel, DateTime.UtcNow, i * 1000 + j));
            });
            Assert.Equal(1600, store.Read(channel).Count());
        }
    }
}
