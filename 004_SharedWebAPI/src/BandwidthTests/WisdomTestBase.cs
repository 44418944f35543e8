using System;
using System.Collections.Generic;
using System.Linq;
using App.Resources;
using MathNet.Numerics.Statistics;
using Seldevel.Common;
using Seldevel.Model;
using SharedWebAPI.Wisdom;

namespace BandwidthTests
{
    /// <summary>
    /// An insight test: a rule that judges a TestContext. A test overrides Evaluate.
    /// </summary>
    public abstract class WisdomTestBase
    {
        const float RatingPerPercentLost = 2.5f;

        readonly string _Title;
        readonly WisdomTestId _TestId;

        protected WisdomTestBase(string title, WisdomTestId testId, FeedbackKind feedbackKind, bool allowClientSideOnlyTest)
        {
            _Title = title;
            _TestId = testId;
            FeedbackKind = feedbackKind;
            AllowClientSideOnlyTest = allowClientSideOnlyTest;
        }

        public FeedbackKind FeedbackKind { get; }

        /// <summary>
        /// Whether the test runs when only the client's side of the trace has data.
        /// </summary>
        public bool AllowClientSideOnlyTest { get; }

        internal abstract WisdomResult Evaluate(TestContext context, bool includeDetails);

        public WisdomTestId GetTestId()
        {
            return _TestId;
        }

        public string GetTitle()
        {
            return _Title;
        }

        protected WisdomResult CreateResult(WisdomResultEnum resultEnum)
        {
            return new WisdomResult { TestID = _TestId, TestTitle = _Title, ResultEnum = resultEnum };
        }

        protected WisdomResult CreateDefaultResult()
        {
            return CreateResult(WisdomResultEnum.Pending);
        }

        /// <summary>
        /// A pass when no host was found; otherwise a failure naming the hosts, in the list's
        /// order, each with its score.
        /// </summary>
        protected WisdomResult BuildResult(TestContext context, List<(IHost host, double score)> hosts)
        {
            if (!hosts.Any())
                return CreateResult(WisdomResultEnum.Pass);
#pragma warning disable 612
            WisdomResult result = CreateResult(WisdomResultEnum.Fail);
#pragma warning restore 612
            result.WisdomHosts = hosts.Select(x => new WisdomHost
            {
                Name = x.host.FullDisplayName,
                HopNumber = context.GetHopNumber(x.host),
                HostID = x.host.HostID,
                UniqueID = context.GetUniqueID(x.host),
                PearsonScore = x.score
            }).ToList();
            return result;
        }

        /// <summary>
        /// A segment per slice, with the target's stats over the slice.
        /// </summary>
        protected static IEnumerable<WisdomSegment> BuildSegments(TestContext context, List<TimeSlice> slices, HopScope scope)
        {
            IHost target = context.GetTargetHost();
            return slices.Select(slice =>
            {
                IDateTimeRange range = slice.GetTimeRange();
                return new WisdomSegment { TimeRange = range, Stats = BuildStats(context.GetStats(new[] { target }, range), target, scope) };
            });
        }

        /// <summary>
        /// The periods starting at the given times, consecutive ones joined into one segment.
        /// </summary>
        protected static List<WisdomSegment> BuildSegments(List<DateTime> times, TimeSpan period)
        {
            List<WisdomSegment> segments = new List<WisdomSegment>();
            foreach (DateTime time in times.OrderBy(t => t))
            {
                WisdomSegment last = segments.LastOrDefault();
                if (last != null && last.TimeRange.End == time)
                    last.TimeRange.End = time + period;
                else
                    segments.Add(new WisdomSegment { TimeRange = new DateTimeRange(time, time + period) });
            }
            return segments;
        }

        /// <summary>
        /// The host's stats that the scope shows (see HopScope); the loss is keyed as the tests
        /// look it up.
        /// </summary>
        protected static List<WisdomStat> BuildStats(InsightStatistics statistics, IHost host, HopScope scope)
        {
            IHostTraceStats stats = statistics.Get(host);
            List<WisdomStat> list = new List<WisdomStat>();
            if (stats == null)
                return list;

            list.Add(new WisdomStat { Key = "Avg", Value = stats.Avg });
            list.Add(new WisdomStat { Key = StringTable.GetString12(), Value = (float)stats.LostPc });
            if (scope == HopScope.Mean)
                return list;
            list.Add(new WisdomStat { Key = "Jitter", Value = stats.Jitter });
            if (scope == HopScope.Target)
                return list;
            list.Add(new WisdomStat { Key = "Min", Value = stats.Min });
            list.Add(new WisdomStat { Key = "Max", Value = stats.Max });
            list.Add(new WisdomStat { Key = "StDev", Value = stats.StdDev });
            list.Add(new WisdomStat { Key = "Count", Value = stats.SampleCount });
            return list;
        }

        protected static List<IDataPointBucket> FilterBuckets(IDataPointBuckets buckets, Func<IDataPointBucket, bool> predicate)
        {
            return buckets.GetBuckets().Where(predicate).ToList();
        }

        /// <summary>
        /// Whether at least that many probes went out in the bucket.
        /// </summary>
        protected static bool HasMinimumPings(IDataPointBucket bucket, int pings)
        {
            return bucket.LatencyCount + bucket.LostPacketCount >= pings;
        }

        /// <summary>
        /// Whether the bucket lost at least the given percentage of at least the given number of
        /// probes.
        /// </summary>
        protected static bool HasMinimumLoss(IDataPointBucket bucket, float minimumLossPercent, float minimumPings)
        {
            return bucket.LostPacketPc >= minimumLossPercent && HasMinimumPings(bucket, (int)Math.Ceiling(minimumPings));
        }

        /// <summary>
        /// The other host's buckets of the same times, in the order of the given ones; a time the
        /// other host has no bucket for is left out.
        /// </summary>
        protected static List<IDataPointBucket> MatchBuckets(List<IDataPointBucket> buckets, IDataPointBuckets other)
        {
            Dictionary<DateTime, IDataPointBucket> byTime = other.GetBuckets().GroupBy(b => b.Time).ToDictionary(g => g.Key, g => g.First());
            return buckets.Where(b => byTime.ContainsKey(b.Time)).Select(b => byTime[b.Time]).ToList();
        }

        /// <summary>
        /// The bucket's call-quality rating (R, 0 to 100) from its latency, jitter and loss: the
        /// delay that a listener feels (latency, twice the jitter and 10 ms of coding) costs a
        /// fortieth of a point per millisecond up to 160 ms and a tenth beyond, and each percent
        /// lost costs 2.5 points. Below 80 a link is loaded.
        /// </summary>
        protected static double GetAverageAggregate(IDataPointBucket bucket)
        {
            double delay = bucket.AverageLatency + 2 * bucket.Jitter + 10;
            double rating = delay < 160 ? 93.2 - delay / 40 : 93.2 - (delay - 120) / 10;
            rating -= RatingPerPercentLost * bucket.LostPacketPc;
            return Math.Max(0, Math.Min(100, rating));
        }

        /// <summary>
        /// The bucket's call-quality score (1 to 4.5) from its rating, as a listener would mark it:
        /// below 4 the loss and delay are heard. The name is the code's own; the score falls as the
        /// bucket loses more.
        /// </summary>
        protected static double GetLossPercent(IDataPointBucket bucket)
        {
            double r = GetAverageAggregate(bucket);
            if (r <= 0)
                return 1;
            return Math.Min(4.5, 1 + 0.035 * r + 0.000007 * r * (r - 60) * (100 - r));
        }

        /// <summary>
        /// A box plot of the host's reply latencies for each period of the range that has replies:
        /// quartiles, whiskers at the furthest values within 1.5 inter-quartile ranges, the values
        /// beyond them as outliers, and the spread and shape of the values.
        /// </summary>
        protected static List<WisdomBoxPlotData> BuildBoxPlots(TestContext context, IHost host, TimeSpan period)
        {
            IDateTimeRange range = context.GetTimeRange();
            return context.GetSamples(host)
                .Where(s => !s.Lost)
                .GroupBy(s => (s.Time - range.Start).Ticks / period.Ticks)
                .OrderBy(g => g.Key)
                .Select(g => BoxPlot(range.Start + TimeSpan.FromTicks(period.Ticks * g.Key), g.Select(s => (double)s.Latency).OrderBy(v => v).ToArray()))
                .ToList();
        }

        static WisdomBoxPlotData BoxPlot(DateTime time, double[] sorted)
        {
            double q1 = SortedArrayStatistics.LowerQuartile(sorted);
            double median = SortedArrayStatistics.Median(sorted);
            double q3 = SortedArrayStatistics.UpperQuartile(sorted);
            double low = q1 - 1.5 * (q3 - q1), high = q3 + 1.5 * (q3 - q1);
            double[] inside = sorted.Where(v => v >= low && v <= high).ToArray();
            double[] deviations = sorted.Select(v => Math.Abs(v - median)).OrderBy(v => v).ToArray();
            return new WisdomBoxPlotData
            {
                Time = time,
                Lower = inside.First(),
                Q1 = q1,
                Median = median,
                Mean = sorted.Average(),
                Q3 = q3,
                Upper = inside.Last(),
                Outliers = sorted.Where(v => v < low || v > high).ToArray(),
                StdDev = Defined(sorted.StandardDeviation()),
                Variance = Defined(sorted.Variance()),
                Skewness = Defined(sorted.Skewness()),
                Kurtosis = Defined(sorted.Kurtosis()),
                MedianAbsDev = SortedArrayStatistics.Median(deviations)
            };
        }

        /// <summary>
        /// A figure that too few values leave undefined reads as zero.
        /// </summary>
        static double Defined(double value)
        {
            return double.IsNaN(value) || double.IsInfinity(value) ? 0 : value;
        }
    }
}
