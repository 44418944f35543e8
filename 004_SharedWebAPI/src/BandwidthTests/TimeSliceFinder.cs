using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Common;
using Seldevel.Model;

namespace BandwidthTests
{
    /// <summary>
    /// A run of consecutive buckets that a test flags.
    /// </summary>
    public class TimeSlice
    {
        readonly DateTime _Start;
        readonly DateTime _End;

        internal TimeSlice(DateTime start, DateTime end)
        {
            _Start = start;
            _End = end;
        }

        public IDateTimeRange GetTimeRange()
        {
            return new DateTimeRange(_Start, _End);
        }
    }

    public static class TimeSliceFinder
    {
        /// <summary>
        /// The runs of at least minimumCount consecutive buckets, each one window long, that hold
        /// samples and match the predicate. A bucket without samples, or one that does not match,
        /// ends a run. A slice ends where its last bucket does, or at the range's end.
        /// </summary>
        public static List<TimeSlice> FindSlices(TimeSpan window, int minimumCount, IDataPointBuckets buckets, IDateTimeRange range, Func<IDataPointBucket, bool> predicate)
        {
            List<TimeSlice> slices = new List<TimeSlice>();
            List<IDataPointBucket> run = new List<IDataPointBucket>();

            foreach (IDataPointBucket bucket in buckets.GetBuckets().OrderBy(b => b.Time))
            {
                bool counts = bucket.LatencyCount + bucket.LostPacketCount > 0 && predicate(bucket);
                if (counts && run.Any() && bucket.Time != run.Last().Time + window)
                    Close(run, slices, window, minimumCount, range);
                if (counts)
                    run.Add(bucket);
                else
                    Close(run, slices, window, minimumCount, range);
            }
            Close(run, slices, window, minimumCount, range);
            return slices;
        }

        static void Close(List<IDataPointBucket> run, List<TimeSlice> slices, TimeSpan window, int minimumCount, IDateTimeRange range)
        {
            if (run.Count >= minimumCount && run.Any())
            {
                DateTime end = run.Last().Time + window;
                slices.Add(new TimeSlice(run.First().Time, end > range.End ? range.End : end));
            }
            run.Clear();
        }
    }
}
