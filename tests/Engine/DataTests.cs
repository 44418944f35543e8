/*
 * Tests the engine's data views: bucketed latency figures, per-host statistics, route discovery,
 * period splitting and comment records. Two tests trace a real target and one a scripted network,
 * both through EngineTestBase. Another builds buckets straight from hand-made samples so the
 * arithmetic can be traced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Xunit;

namespace Tests.Engine
{
    public class DataTests : EngineTestBase
    {
        /// <summary>
        /// The scripted routers answer hops 1 and 2.
        /// </summary>
        static readonly IPAddress[] Routers = { IPAddress.Parse("10.9.0.1"), IPAddress.Parse("10.9.0.2") };

        [Fact]
        public void BucketsStatsAndTimeRangeOfARealTrace()
        {
            ICollector collector = Trace();
            // Pausing after at least four samples keeps the range and sample list from moving
            // under the asserts.
            WaitFor(() => collector.GetSampleCount() >= 4);
            collector.Pause();

            IDateTimeRange range = collector.GetDataTemporals();
            List<Sample> samples = collector.GetSamples(1, DateTime.MinValue, DateTime.MaxValue);
            // The data range runs from the first to the last sample of host 1.
            Assert.Equal(samples.First().Time, range.Start);
            Assert.Equal(samples.Last().Time, range.End);

            // A one-hour bucket covers this short trace, so there is one bucket, and every sample
            // counts either as a latency or as a lost packet.
            IDataPointBuckets buckets = collector.GetDataPointBuckets(1, range.Start, range.End, TimeSpan.FromHours(1).Ticks, true, false);
            IDataPointBucket bucket = Assert.Single(buckets.GetBuckets());
            Assert.Equal(samples.Count, bucket.LatencyCount + bucket.LostPacketCount);
            Assert.InRange(bucket.AverageLatency, bucket.LatencyMinimum, bucket.LatencyMaximum);

            // An empty host-ID list still yields statistics for host 1.
            ITraceStats stats = collector.GetTraceStats(range.Start, range.End, new int[0]);
            Assert.Equal(new[] { 1 }, stats.GetHostIDs());
            stats.SetStatDefs(new StatDefinitions { new StatDefinition { Name = "Count" } });
            IHostTraceStats host = collector.GetTraceStatsByHostIDs(new[] { 1 }, range.Start, range.End, stats.StatDefs.GetNames()).GetHostStats()[0];
            // The "Count" stat equals the bucket's latency count, while "Avg", not defined here,
            // reads as null.
            Assert.Equal((double?)bucket.LatencyCount, host.GetValue("Count"));
            Assert.Null(host.GetValue("Avg"));
        }

        /// <summary>
        /// Two routers and the target over four rounds: the target loses round 3, the second
        /// router rounds 2 and 3.
        /// </summary>
        [Fact]
        public void BucketAndStatsArithmeticOnAScriptedRoute()
        {
            // One row per hop: the first router answers 1 ms every round, and the second 5, lost,
            // lost, 9. The target answers 10, 20, lost, 40. A fifth probe at any hop waits
            // forever, so exactly 12 samples arrive: 3 hops times 4 rounds.
            UseServer(new ScriptedProbeSender(Routers,
                new double?[] { 1, 1, 1, 1 },
                new double?[] { 5, null, null, 9 },
                new double?[] { 10, 20, null, 40 }));
            ICollector collector = Trace();
            WaitFor(() => collector.GetSampleCount() >= 12);

            IHost[] route = collector.GetRoute();
            // The target is hop 3 and keeps host ID 1, while the routers take hops 1 and 2.
            Assert.Equal(new[] { 1, 2, 3 }, route.Select(h => h.HopNumber));
            Assert.Equal(Routers, route.Take(2).Select(h => h.IPAddress));
            Assert.Equal(1, route[2].HostID);

            IDataPointBucket target = collector.GetDataPointBuckets(1, DateTime.MinValue, DateTime.MaxValue, TimeSpan.FromHours(1).Ticks, true, false).GetBuckets().Single();
            // The target answered 10, 20 and 40: minimum 10, average 70/3 ≈ 23.333, maximum 40.
            // Jitter is the mean step, (|20-10| + |40-20|) / 2 = 15, and 1 loss in 4 rounds is
            // 25%.
            Assert.Equal((10f, 23.333f, 40f), (target.LatencyMinimum, (float)Math.Round(target.AverageLatency, 3), target.LatencyMaximum));
            Assert.Equal(15f, target.Jitter);
            Assert.Equal((3, 1, 25.0), (target.LatencyCount, target.LostPacketCount, target.LostPacketPc));

            IHostTraceStats router = collector.GetTraceStats(DateTime.MinValue, DateTime.MaxValue, null).GetHostStats()[1];
            // The entry at index 1 has the second router's figures: 2 answered and 2 lost (50%),
            // values 5 and 9 giving minimum 5, average 7, maximum 9 and current 9. Jitter is |9-5|
            // = 4, and the standard deviation is sqrt(((5-7)² + (9-7)²) / 2) = 2.
            Assert.Equal((2, 2, 50.0, 5f, 7f, 9f, 9f, 4f), (router.SampleCount, router.LostCount, router.LostPc, router.Min, router.Avg, router.Max, router.Cur, router.Jitter));
            Assert.Equal(2f, router.StdDev);

            // With the jitter flag off, the same bucket reports 0 jitter.
            IDataPointBucket noJitter = collector.GetDataPointBuckets(1, DateTime.MinValue, DateTime.MaxValue, TimeSpan.FromHours(1).Ticks, false, false).GetBuckets().Single();
            Assert.Equal(0f, noJitter.Jitter);
        }

        /// <summary>
        /// Samples at 0 s (10), 5 s (30), 20 s (lost) and 30 s (50), split into 10-second periods.
        /// Period 0 gets 10 and 30, giving average 20 and jitter 20, and period 1 is empty. Period
        /// 2 gets the loss and the 50, with the sample at the 30-second end still counted.
        /// </summary>
        [Theory]
        [InlineData(false, new[] { 0, 2 })]
        [InlineData(true, new[] { 0, 1, 2 })]
        public void PeriodsSplitSamplesAndEmptyOnesAreLeftOutUnlessAsked(bool includeEmpty, int[] indexes)
        {
            DateTime start = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            Sample[] samples =
            {
                new Sample(start, 10, false), new Sample(start.AddSeconds(5), 30, false),
                new Sample(start.AddSeconds(20), 0, true), new Sample(start.AddSeconds(30), 50, false)
            };

            List<IDataPointBucket> buckets = DataPointBuckets.Build(1, samples, start, start.AddSeconds(30), TimeSpan.FromSeconds(10), true, includeEmpty).GetBuckets();

            Assert.Equal(indexes, buckets.Select(b => b.Index));
            Assert.Equal((2, 20f, 20f), (buckets[0].LatencyCount, buckets[0].AverageLatency, buckets[0].Jitter));
            IDataPointBucket last = buckets.Last();
            Assert.Equal((1, 1, 50.0, start.AddSeconds(20)), (last.LatencyCount, last.LostPacketCount, last.LostPacketPc, last.Time));
            // A zero period width is rejected with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => DataPointBuckets.Build(1, samples, start, start, TimeSpan.Zero, true, true));
        }

        [Fact]
        public void CommentsAreInsertedUpdatedDeletedAndListed()
        {
            ICollector collector = Trace();
            CommentRecord first = new CommentRecord();
            first.Text("slow at noon");
            first.Date(new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc));
            CommentRecord second = new CommentRecord();
            second.Text("earlier");
            second.Date(first.Date().AddHours(-1));

            // The two inserts get different ids, and the listing puts "earlier" first although it
            // was inserted second.
            long id = collector.UpdateComment(first, CommentAction.Insert).Id();
            long other = collector.UpdateComment(second, CommentAction.Insert).Id();
            Assert.NotEqual(id, other);
            Assert.Equal(new[] { "earlier", "slow at noon" }, collector.GetComments().Select(c => c.Text()));

            CommentRecord edit = new CommentRecord();
            edit.Id(id);
            edit.Text("fine again");
            edit.Date(first.Date());
            edit.IsPublic(true);
            // The update, matched by id, replaces text and public flag; the delete is matched by
            // the second record's id on a copy.
            collector.UpdateComment(edit, CommentAction.Update);
            collector.UpdateComment(second.Copy().WithId(other), CommentAction.Delete);

            CommentRecord left = Assert.Single(collector.GetComments());
            Assert.Equal(("fine again", true, id), (left.Text(), left.IsPublic(), left.Id()));
            // Updating the deleted id throws KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => collector.UpdateComment(second.Copy().WithId(other), CommentAction.Update));
        }
    }

    static class CommentTestExtensions
    {
        /// <summary>
        /// Sets the id on the record itself and returns it, so it chains after Copy.
        /// </summary>
        public static CommentRecord WithId(this CommentRecord comment, long id)
        {
            comment.Id(id);
            return comment;
        }
    }
}
