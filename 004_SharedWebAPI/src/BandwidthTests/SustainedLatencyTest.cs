/*
 * Flags sustained poor service at the target host. Its data points are grouped into five-minute
 * buckets, and an expected latency is derived from their average minimum latency. TimeSliceFinder
 * then returns the runs of buckets that meet the loss-or-latency condition. Any runs found become
 * date-ordered segments and set a sustained-poor-quality failure; otherwise the result stays
 * NotRelevant. When details are requested, five charts sharing one bucket time axis are attached
 * for the target hop.
 */
using Seldevel.Common;
using Seldevel.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using SharedWebAPI.Wisdom;
using App.Resources;

namespace BandwidthTests
{
  internal class SustainedLatencyTest : WisdomTestBase
  {
    public SustainedLatencyTest() : base(StringTable.GetString132(), WisdomTestId.WanTestF, FeedbackKind.KindThird, false) { }

    internal override WisdomResult Evaluate(TestContext context, bool includeDetails)
    {
      float latencyExpectedByBoundaries = 4f;
      TimeSpan window = TimeSpan.FromMinutes(5.0);
      var buckets = context.GetDataPointBuckets(context.GetTargetHost(), window, true, true);
      var timeRange = context.GetTimeRange();
      // Each pair holds an upper bound on average minimum latency and a percentage multiplier. The
      // pairs are scanned in order, so the bounds must stay ascending for the first match to be
      // the tightest one.
      var latenciesProfile = new ThresholdPair<float, float>[4] { new ThresholdPair<float, float>(30f, 400f), new ThresholdPair<float, float>(60f, 300f), new ThresholdPair<float, float>(100f, 250f), new ThresholdPair<float, float>(150f, 200f) };
      float latencyByDefaultProfile = 150f;
      // LINQ's Average throws InvalidOperationException on an empty sequence, so at least one
      // bucket is needed to reach the rest of the test.
      var averageLatency = buckets.GetBuckets().Average(bucket => bucket.LatencyMinimum);
      var fromBoundary = latenciesProfile.FirstOrDefault(profile => averageLatency < profile.GetFirst());
      // For example, an average of 50 skips the 30 bound and matches 60, so the expected latency
      // is 50 × 300 / 100 = 150. An average of 200 matches no bound, FirstOrDefault yields null,
      // and the 150 default gives 300.
      var latencyToExpect = averageLatency * ((fromBoundary?.GetSecond() ?? latencyByDefaultProfile) / 100f);

      // NotRelevant, not Pass, is reported when no slice is found.
      WisdomResultEnum wisdomResultEnum = WisdomResultEnum.NotRelevant;
      List<WisdomSegments> wisdomSegmentsList = new List<WisdomSegments>();

      // A bucket qualifies when its loss percent is below the 4 held in
      // latencyExpectedByBoundaries, or when its average latency exceeds the derived expectation.
      List<TimeSlice> sustainedFindings = TimeSliceFinder.FindSlices(window, 2, buckets, timeRange, b => GetLossPercent(b) < latencyExpectedByBoundaries || b.AverageLatency > latencyToExpect);
      if (sustainedFindings.Any())
      {
        // Sorts newest day first. Only the date part is compared, and OrderByDescending is stable,
        // so segments from the same day keep their BuildSegments order.
        List<WisdomSegment> source = BuildSegments(context, sustainedFindings, HopScope.Default).OrderByDescending(segment => segment.TimeRange.Start.Date).ToList();
        wisdomSegmentsList.Add(new WisdomSegments { Title = string.Format(StringTable.GetString133(), latencyExpectedByBoundaries), Segments = source });
        wisdomResultEnum = WisdomResultEnum.Fail_Target_SustainedPoorQualityOfService;
      }

      List<WisdomTestHopDetail> testHopDetailList = null;
      if (includeDetails)
      {
        IHost host = context.GetTargetHost();
        var series = buckets.GetBuckets();
        // One time axis built from the buckets is reused by every chart so that their points line
        // up.
        List<DateTime> timeSeries = series.Select(f => context.GetBucketTime(window, f)).ToList();

        testHopDetailList = new List<WisdomTestHopDetail> {
          new WisdomTestHopDetail {
            HostId = host.HostID,
            Name = host.FullDisplayName,
            HopNumber = context.GetHopNumber(host),
            Details = string.Format(StringTable.GetString134(), window.TotalMinutes),
            WisdomCharts = new List<WisdomChart> {
              new WisdomChart {
                Title = StringTable.GetString135(),
                Series = new List<string> { StringTable.GetString100() },
                SeriesData = new List<double[]> { series.Select(f => (double) GetLossPercent(f)).ToArray() },
                TimeSeries = timeSeries,
                TimeBaseUnitStep = (int) window.TotalMinutes,
                ColSize = 12
              },
              new WisdomChart {
                Title = StringTable.GetString122(),
                Series = new List<string> { string.Format(StringTable.GetString136(), latencyToExpect), string.Format(StringTable.GetString137(), series.Average(f => f.LatencyMinimum)) },
                SeriesData = new List<double[]> { series.Select(f => (double) f.AverageLatency).ToArray(), series.Select(f => (double) f.LatencyMinimum).ToArray()  },
                TimeSeries = timeSeries,
                TimeBaseUnitStep = (int) window.TotalMinutes,
                ColSize = 12
              },
              new WisdomChart {
                Title = StringTable.GetString123(),
                Series = new List<string> { StringTable.GetString100() },
                SeriesData = new List<double[]> { series.Select(f => (double) f.Jitter).ToArray() },
                TimeSeries = timeSeries,
                TimeBaseUnitStep = (int) window.TotalMinutes,
                ColSize = 12
              },
              new WisdomChart {
                Title = StringTable.GetString130(),
                Series = new List<string> { StringTable.GetString100() },
                SeriesData = new List<double[]> { series.Select(f => (double) f.LostPacketPc).ToArray() },
                TimeSeries = timeSeries,
                TimeBaseUnitStep = (int) window.TotalMinutes,
                ColSize = 12
              },
              new WisdomChart {
                Title = StringTable.GetString131(),
                Series = new List<string> { StringTable.GetString100() },
                SeriesData = new List<double[]> { series.Select(f => (double) f.LatencyCount + (double) f.LostPacketCount).ToArray() },
                TimeSeries = timeSeries,
                TimeBaseUnitStep = (int) window.TotalMinutes,
                ColSize = 12
              }
            }
          }
        };
      }

      // WisdomSegments stays an empty list when nothing was found, and HopDetails is null unless
      // details were requested.
      var wisdomResult = CreateDefaultResult();
      wisdomResult.ResultEnum = wisdomResultEnum;
      wisdomResult.WisdomSegments = wisdomSegmentsList;
      wisdomResult.HopDetails = testHopDetailList;
      
      return wisdomResult;
    }
  }
}
