/*
 * Measures latency to the target host in one-minute buckets and, when details are requested,
 * builds a single hop detail with seven time-series charts and a box plot. It derives a latency
 * threshold from the average of the per-bucket minimum latencies, using a tiered percentage table.
 * That threshold only appears in a chart series label. The returned result is always Pass, so the
 * data shapes only the charts. The test context supplies the buckets, bucket timestamps, the hop
 * number and the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Resources;
using SharedWebAPI.Wisdom;
using Seldevel.Model;

namespace BandwidthTests
{
    public class LatencyHopTest : WisdomTestBase
    {
        /// <summary>
        /// Hands the base class its display string from the string table, the LatencyTestJ id,
        /// FeedbackKind.KindSecond and false.
        /// </summary>
        public LatencyHopTest()
            : base(StringTable.GetString156(), WisdomTestId.LatencyTestJ, FeedbackKind.KindSecond, false)
        {
        }
        /// <summary>
        /// Every call returns Pass. The includeDetails flag decides only whether HopDetails is
        /// empty or holds one entry for the target host.
        /// </summary>
        internal override WisdomResult Evaluate(TestContext context, bool includeDetails)
        {
            // This span sets the bucket width. Through TotalMinutes (1 here) it also sets each
            // chart's TimeBaseUnitStep and the number formatted into the detail text and the box
            // plot title, so changing it here keeps all of them in step.
            TimeSpan bucketSize = TimeSpan.FromMinutes(1);
            IHost host = context.GetTargetHost();

            // Each chart series below comes from its own GetBuckets() pass and is paired index by
            // index with the shared times list.
            IDataPointBuckets buckets = context.GetDataPointBuckets(context.GetTargetHost(), bucketSize, true, true);
            IEnumerable<IHost> hosts = context.GetAllHosts();

            // Each pair is an exclusive upper bound on the average minimum latency, then a
            // percentage. The pairs are in ascending order, so FirstOrDefault picks the lowest
            // tier the average falls under.
            ThresholdPair<float, float>[] thresholds =
            {
                new ThresholdPair<float, float>(30, 400),
                new ThresholdPair<float, float>(60, 300),
                new ThresholdPair<float, float>(100, 250),
                new ThresholdPair<float, float>(150, 200)
            };

            float defaultPercent = 150;
            var averageMinimum = buckets.GetBuckets().Average(b => b.LatencyMinimum);
            // When the average minimum is 150 or more, no pair matches and FirstOrDefault returns
            // null, so the 150 percent default applies.
            var threshold = thresholds.FirstOrDefault(t => averageMinimum < t.GetFirst());
            // For an average minimum of 45, the matching pair is (60, 300), giving 45 * 3 = 135.
            // For an average of 200, the default gives 200 * 1.5 = 300.
            var minimumThreshold = averageMinimum * ((threshold?.GetSecond() ?? defaultPercent) / 100);

            // When details are not requested, this empty list is what the result carries.
            var hopDetails = new List<WisdomTestHopDetail>();
            if (includeDetails)
            {
                // The timestamps are computed once and shared as the time axis of all seven
                // charts.
                List<DateTime> times = buckets.GetBuckets().Select(b => context.GetBucketTime(bucketSize, b)).ToList();
                hopDetails = new List<WisdomTestHopDetail>
                {
                    new WisdomTestHopDetail
                    {
                        // Every chart uses a column size of 12 and a one-bucket time step.
                        HostId = host.HostID,
                        Name = host.FullDisplayName,
                        HopNumber = context.GetHopNumber(host),
                        Details = string.Format(StringTable.GetString134(), bucketSize.TotalMinutes),
                        WisdomCharts = new List<WisdomChart>
                        {
                            new WisdomChart
                            {
                                // In order, the charts show loss percent, the average aggregate,
                                // average against minimum latency, the position of the average
                                // between minimum and maximum, jitter, jitter as a percentage of
                                // average latency, and samples plus lost packets.
                                Title = StringTable.GetString135(),
                                Series = new List<string> {StringTable.GetString100()},
                                SeriesData = new List<double[]>
                                {
                                    buckets.GetBuckets().Select(b => GetLossPercent(b)).ToArray()
                                },
                                TimeSeries = times,
                                TimeBaseUnitStep = (int)bucketSize.TotalMinutes,
                                ColSize = 12
                            },
                            new WisdomChart
                            {
                                Title = StringTable.GetString157(),
                                Series = new List<string> {StringTable.GetString100()},
                                SeriesData = new List<double[]>
                                {
                                    buckets.GetBuckets().Select(b => GetAverageAggregate(b)).ToArray()
                                },
                                TimeSeries = times,
                                TimeBaseUnitStep = (int)bucketSize.TotalMinutes,
                                ColSize = 12
                            },
                            new WisdomChart
                            {
                                Title = StringTable.GetString122(),
                                Series = new List<string>
                                {
                                    string.Format(StringTable.GetString136(), minimumThreshold),
                                    string.Format(StringTable.GetString137(), buckets.GetBuckets().Average(b => b.LatencyMinimum))
                                },
                                SeriesData = new List<double[]>
                                {
                                    buckets.GetBuckets().Select(b => (double)b.AverageLatency).ToArray(),
                                    buckets.GetBuckets().Select(b => (double)b.LatencyMinimum).ToArray()
                                },
                                TimeSeries = times,
                                TimeBaseUnitStep = (int)bucketSize.TotalMinutes,
                                ColSize = 12
                            },
                            new WisdomChart
                            {
                                Title = StringTable.GetString158(),
                                Series = new List<string> {StringTable.GetString159()},
                                SeriesData = new List<double[]>
                                {
                                    buckets.GetBuckets().Select(b => (double)(b.AverageLatency - b.LatencyMinimum) / (b.LatencyMaximum - b.LatencyMinimum)).ToArray()
                                },
                                TimeSeries = times,
                                TimeBaseUnitStep = (int)bucketSize.TotalMinutes,
                                ColSize = 12
                            },
                            new WisdomChart
                            {
                                Title = StringTable.GetString123(),
                                Series = new List<string> {StringTable.GetString100()},
                                SeriesData = new List<double[]>
                                {
                                    buckets.GetBuckets().Select(b => (double)b.Jitter).ToArray()
                                },
                                TimeSeries = times,
                                TimeBaseUnitStep = (int)bucketSize.TotalMinutes,
                                ColSize = 12
                            },
                            new WisdomChart
                            {
                                Title = StringTable.GetString160(),
                                Series = new List<string> {StringTable.GetString159()},
                                SeriesData = new List<double[]>
                                {
                                    buckets.GetBuckets().Select(b => b.Jitter / b.AverageLatency * 100d).ToArray()
                                },
                                TimeSeries = times,
                                TimeBaseUnitStep = (int)bucketSize.TotalMinutes,
                                ColSize = 12
                            },
                            new WisdomChart
                            {
                                Title = StringTable.GetString131(),
                                Series = new List<string> {StringTable.GetString100()},
                                SeriesData = new List<double[]>
                                {
                                    buckets.GetBuckets().Select(b => (double)(b.LatencyCount + b.LostPacketCount)).ToArray()
                                },
                                TimeSeries = times,
                                TimeBaseUnitStep = (int)bucketSize.TotalMinutes,
                                ColSize = 12
                            }
                        },
                        BoxPlotChart = new WisdomBoxPlotChart
                        {
                            Title = string.Format(StringTable.GetString161(), bucketSize.TotalMinutes),
                            Data = BuildBoxPlots(context, host, bucketSize)
                        }
                    }
                };
            }

            // The result is Pass whatever the bucket data shows, because minimumThreshold is used
            // only as a chart label.
            var result = CreateResult(WisdomResultEnum.Pass);
            result.ResultEnum = WisdomResultEnum.Pass;
            result.HopDetails = hopDetails;
            return result;
        }
    }
}
