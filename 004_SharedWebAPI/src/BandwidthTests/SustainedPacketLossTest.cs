/*
 * Searches the target host's five-minute buckets for sustained packet loss with three
 * TimeSliceFinder passes. They look for loss of at least 10%, loss strictly between 2% and 10%,
 * and loss above 1% whose segments BuildSegments reports at 2 or more. Each pass that yields
 * segments adds a titled group. The severe pass sets its own failure, and the other two set
 * sustained poor quality of service only while the result is still Pass. Optional charts plot loss
 * percent and a per-bucket sample count.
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
  internal class SustainedPacketLossTest : WisdomTestBase
  {
    public SustainedPacketLossTest() : base(StringTable.GetString125(), WisdomTestId.WanTestD, FeedbackKind.KindThird, false) { }

    internal override WisdomResult Evaluate(TestContext context, bool includeDetails)
    {
      TimeSpan window = TimeSpan.FromMinutes(5.0);
      IDataPointBuckets buckets = context.GetDataPointBuckets(context.GetTargetHost(), window, true, true);
      var timeRange = context.GetTimeRange();
      // Pass is kept only if none of the three passes adds a group.
      WisdomResultEnum wisdomResultEnum = WisdomResultEnum.Pass;
      List<WisdomSegments> wisdomSegmentsList = new List<WisdomSegments>();

      // #1, #2 - PACKET LOSS overall unstable and severe than 10%
      List<TimeSlice> severeLoss = TimeSliceFinder.FindSlices(window, 2, buckets, timeRange, bucket => bucket.LostPacketPc >= 10f);
      if (severeLoss.Any())
      {
        // Orders by full start time, newest first, unlike the date-only ordering used for the
        // other groups.
        severeLoss = severeLoss.OrderByDescending(slice => slice.GetTimeRange().Start).ToList();

        wisdomSegmentsList.Add(new WisdomSegments { Title = StringTable.GetString126(), Segments = BuildSegments(context, severeLoss, HopScope.Target).ToList() });
        wisdomResultEnum = WisdomResultEnum.Fail_WAN_SustainedPacketLossFound;
      }

      // #1, #2 - PACKET LOSS overall unstable, above 2% and below 10%
      List<TimeSlice> moderateLoss = TimeSliceFinder.FindSlices(window, 2, buckets, timeRange, bucket => bucket.LostPacketPc > 2f && bucket.LostPacketPc < 10f);
      if (moderateLoss.Any())
      {
        // Sorted ascending by the stat keyed by GetString12, with segments lacking it placed first
        // as -1, then newest day first within equal values.
        List<WisdomSegment> wisdomSegmentList = BuildSegments(context, moderateLoss, HopScope.Target).OrderBy(segment => segment.Stats.FirstOrDefault(stat => stat.Key == StringTable.GetString12())?.Value ?? -1f).ThenByDescending(segment => segment.TimeRange.Start.Date).ToList();
        wisdomSegmentsList.Add(new WisdomSegments { Title = StringTable.GetString127(), Segments = wisdomSegmentList });
        // A severe-loss result found above is kept.
        if (wisdomResultEnum == WisdomResultEnum.Pass)
          wisdomResultEnum = WisdomResultEnum.Fail_Target_SustainedPoorQualityOfService;
      }

      // With num at 2, the slice predicate is loss above 1%, which is looser than the final rule.
      // The later filter keeps only segments whose keyed stat is at least 2, so a segment at 1.5,
      // or one without the stat, is dropped.
      int num = 2;
      List<TimeSlice> lossCount = TimeSliceFinder.FindSlices(window, 2, buckets, timeRange, bucket => bucket.LostPacketPc > num - 1f);
      if (lossCount.Any())
      {
        List<WisdomSegment> wisdomSegmentList = BuildSegments(context, lossCount, HopScope.Target).Where(segment => (segment.Stats.FirstOrDefault(stat => stat.Key == StringTable.GetString12())?.Value ?? -1f) >= num).OrderByDescending(segment => segment.TimeRange.Start.Date).ToList();
        // The slices may all be filtered out, so the group and the failure are added only if
        // segments remain.
        if (wisdomSegmentList.Any())
        {
          wisdomSegmentsList.Add(new WisdomSegments { Title = string.Format(StringTable.GetString128(), num), Segments = wisdomSegmentList });
          if (wisdomResultEnum == WisdomResultEnum.Pass)
            wisdomResultEnum = WisdomResultEnum.Fail_Target_SustainedPoorQualityOfService;
        }
      }

      List<WisdomTestHopDetail> testHopDetailList = null;
      if (includeDetails)
      {
        IHost host = context.GetTargetHost();
        var series = buckets.GetBuckets();
        List<DateTime> timeSeries = series.Select(f => context.GetBucketTime(window, f)).ToList();

        testHopDetailList = new List<WisdomTestHopDetail> {
          new WisdomTestHopDetail {
            HostId = host.HostID,
            Name = host.FullDisplayName,
            HopNumber = context.GetHopNumber(host),
            Details = string.Format(StringTable.GetString129(), window.TotalMinutes),
            WisdomCharts = new List<WisdomChart> {
              new WisdomChart {
                // Chart values come straight from each bucket, in the same order as the shared
                // time axis.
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
                SeriesData = new List<double[]> { series.Select(f => (double) f.LostPacketCount + (double) f.LatencyCount).ToArray() },
                TimeSeries = timeSeries,
                TimeBaseUnitStep = (int) window.TotalMinutes,
                ColSize = 12
              }
            }
          }
        };
      }

      var wisdomResult = new WisdomResult();
      wisdomResult.TestID = GetTestId();
      wisdomResult.TestTitle = GetTitle();
      wisdomResult.ResultEnum = wisdomResultEnum;
      // Null, not an empty list, is returned when no group was added.
      wisdomResult.WisdomSegments = wisdomSegmentsList.Any() ? wisdomSegmentsList : null;
      wisdomResult.HopDetails = testHopDetailList;
      return wisdomResult;
    }
  }
}
